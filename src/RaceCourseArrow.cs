/*
 * Places a bobbing arrow on the canvas over the point the local user must sail to next. Before any
 * leg is done that is the average start of leg 0; otherwise it is the average end of the leg
 * indexed LegIndex - 1. Each frame Update raises that point by m_offsetYWorldPos, projects it
 * through the main camera and converts it to canvas coordinates. A missing manager, user or point,
 * or a point behind the camera, hides the arrow. m_isShown makes Play and Stop run only when
 * visibility changes.
 */
using UI.SpriteClips;
using UnityEngine;

public class RaceCourseArrow : MonoBehaviour 
{
    [SerializeField]
    private MoveUIElementBackAndForth m_arrow = null;
    [SerializeField]
    private float m_offsetYWorldPos = 1.15f;

    private RectTransform m_rectTransform;
    private RectTransform m_canvasRectTransform;
    /// <summary>
    /// Reset in OnDisable so the first _Show after re-enabling calls Play again.
    /// </summary>
    private bool m_isShown = false;
	
	private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_canvasRectTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

        if (m_arrow == null)
        {
            m_arrow = GetComponentInChildren<MoveUIElementBackAndForth>();
        }
    }

    private void Start()
    {
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning)
        {
            gameObject.SetActive(false);
        }
    }
    
    private void OnDisable()
    {
        m_isShown = false;
    }

    void Update () 
	{
        if(Singleton<UsersManager>.Instance == null || Singleton<UsersManager>.Instance.LocalUser == null)
        {
            _Hide();
            return;
        }

        User localUser = Singleton<UsersManager>.Instance.LocalUser;

        GameplayManager gpManager = Singleton<GameplayManager>.Instance;
        if (gpManager == null)
        {
            _Hide();
            return;
        }

        // LegIndex 0 gives -1, which selects leg 0's start; LegIndex 3 gives the end of leg 2.
        int worldPosIndex = localUser.LegIndex - 1;
        Vector3? raceCoursePosNullable = worldPosIndex == -1 ? gpManager.GetLegAvgStartPosNullable(0) : gpManager.GetLegAvgEndPosNullable(worldPosIndex);
        if (!raceCoursePosNullable.HasValue)
        {
            _Hide();
            return;
        }

        Vector3 raceCoursePos = raceCoursePosNullable.Value;
        raceCoursePos.y += m_offsetYWorldPos;
        var point = Camera.main.WorldToViewportPoint(raceCoursePos);
        // A viewport z of zero or less means the point is at or behind the camera plane, where x
        // and y are not meaningful.
        if (point.z <= 0.0f)
        {
            _Hide();
            return;
        }

        // Viewport 0..1 is mapped to a range centred on the canvas middle, e.g. x = 0.75 on a
        // 1920-wide canvas gives 1440 - 960 = 480.
        m_rectTransform.anchoredPosition = new Vector2(point.x * m_canvasRectTransform.sizeDelta.x - m_canvasRectTransform.sizeDelta.x * 0.5f, point.y * m_canvasRectTransform.sizeDelta.y - m_canvasRectTransform.sizeDelta.y * 0.5f);
        _Show();
    }

    private void _Hide()
    {
        if(!m_isShown)
        {
            return;
        }

        m_arrow.Stop(null);
        m_isShown = false;
    }

    private void _Show()
    {
        if(m_isShown)
        {
            return;
        }

        m_arrow.Play();
        m_isShown = true;
    }
}
