/*
 * Coaches the player toward a target true wind angle on the local user's boat. Each frame, Update
 * compares the absolute wind angle with the target. Outside the tolerance, a ghost wind sock
 * glides toward the red sock and the "find" text shows. Inside it, the green sock and the "best"
 * text show instead. Separately, while a wind sock highlight instance exists, a thin pointer is
 * stretched and rotated from this tip toward the nearest edge midpoint of that highlight. Show
 * reveals the content after a delay. SetBestVMGTargeted supplies the target that Update reads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTipVMG : MonoBehaviour
{
    public static TutorialTipVMG Instance { get; private set; }

    [SerializeField]
    private GameObject m_tutorialTipContent;

    [SerializeField]
    private GameObject m_windSockRed;

    [SerializeField]
    private GameObject m_windSockGreen;

    [SerializeField]
    private GameObject m_windSockGhost;

    [SerializeField]
    private GameObject m_textFindVMG;

    [SerializeField]
    private GameObject m_textBestVMG;

    [SerializeField]
    private GameObject m_arrowPointer;

    [SerializeField]
    private GameObject m_progressBarre;

    [SerializeField]
    private GameObject m_arrowPointerDebug;

    public float TargetBestVMGTWA => targetBestVMGTWA;

    public float SignedTargetBestVMGTWA => signedTargetBestVMGTWA;

    /// <summary>
    /// Authored start position of the ghost sock, captured in Awake; every lerp loop begins here.
    /// </summary>
    private Vector3 m_posOriginalGhost;
    /// <summary>
    /// Ghost animation clock in seconds. It wraps to 0 at m_timeMaxToReset, and is zeroed when the
    /// angle is on target or the content is hidden.
    /// </summary>
    private float m_timeElapsed = 0;
    private float m_timeMaxToReset = 2;

    /// <summary>
    /// 181 fails the "&lt;= 180" test in Update, so until SetBestVMGTargeted is called the tip
    /// stays in the green, on-target state.
    /// </summary>
    private float targetBestVMGTWA = 181;
    /// <summary>
    /// Keeps the sign for SignedTargetBestVMGTWA; Update itself only uses the absolute value.
    /// </summary>
    private float signedTargetBestVMGTWA = 181;
    /// <summary>
    /// Tolerance in degrees around the target; SetBestVMGTargeted replaces it, defaulting to 1.5.
    /// </summary>
    private float allowedVariationBestVMG = 2;

    /// <summary>
    /// The content starts hidden so it only appears through Show.
    /// </summary>
    protected void Awake()
    {
        Hide();
        m_posOriginalGhost = m_windSockGhost.transform.localPosition;
    }

    protected void OnEnable()
    {
        Instance = this;
    }

    protected void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }

    void Update()
    {
        if (m_tutorialTipContent.activeSelf)
        {
            // The sign is dropped so an angle on either side matches the same absolute target.
            float twaAbs = Mathf.Abs(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Wind.TwaDegrees);
            // Example: target 45, tolerance 1.5. A wind angle of -50 gives 50, a difference of 5,
            // so the coaching branch runs. An angle of 46 gives a difference of 1, so the
            // on-target branch runs.
            if (Mathf.Abs(twaAbs - targetBestVMGTWA) > allowedVariationBestVMG && targetBestVMGTWA <= 180)
            {
                // Af first the exemple of the wind sock at max VMG.
                m_windSockGhost.transform.localPosition = Vector3.Lerp(m_posOriginalGhost, m_windSockRed.transform.localPosition, m_timeElapsed * 1);
                // Vector3.Lerp clamps t to 0..1, so the ghost travels for one second and then
                // rests on the red sock until the 2 s wrap. Alpha is min(1, 2 × remaining distance
                // / total distance), so the ghost stays opaque for the first half of the trip and
                // fades after that. At 75% of the way, 25% remains, giving alpha 0.5; on arrival,
                // alpha is 0.
                m_windSockGhost.GetComponent<CanvasGroup>().alpha = Mathf.Min(1, Vector3.Distance(m_windSockRed.transform.localPosition, m_windSockGhost.transform.localPosition) * 2 / Vector3.Distance(m_windSockRed.transform.localPosition, m_posOriginalGhost));

                // The activeSelf checks only change state when needed, rather than calling
                // SetActive every frame.
                if (!m_windSockRed.activeSelf) m_windSockRed.SetActive(true);
                if (!m_windSockGhost.activeSelf) m_windSockGhost.SetActive(true);
                if (m_windSockGreen.activeSelf) m_windSockGreen.SetActive(false);

                if (!m_textFindVMG.activeSelf) m_textFindVMG.SetActive(true);
                if (m_textBestVMG.activeSelf) m_textBestVMG.SetActive(false);
                m_timeElapsed += Time.deltaTime;
                if (m_timeElapsed >= m_timeMaxToReset)
                    m_timeElapsed = 0;
            }
            else
            {
                // Zeroed so the ghost restarts from its origin the next time the angle drifts off
                // target.
                m_timeElapsed = 0;

                if (m_windSockRed.activeSelf) m_windSockRed.SetActive(false);
                if (m_windSockGhost.activeSelf) m_windSockGhost.SetActive(false);
                if (!m_windSockGreen.activeSelf) m_windSockGreen.SetActive(true);

                if (m_textFindVMG.activeSelf) m_textFindVMG.SetActive(false);
                if (!m_textBestVMG.activeSelf) m_textBestVMG.SetActive(true);
            }
        }
        else m_timeElapsed = 0;

        if (TutorialHightlightWindSockSchool.Instance)
        {
            // The loop picks, from four points on the highlight, the one nearest the pointer: top,
            // bottom, right and left edge midpoints. Each is half the rect height or width times
            // localScale.x (x scales both axes). Example: height 100 and scale 0.5 put the top
            // point 25 units above the highlight's anchoredPosition.
            Vector2 posTargetDelta = Vector2.zero;
            float distanceMin = 9999f;
            // The pointer origin is its anchoredPosition plus this tip's anchoredPosition, plus
            // (-half screen width, +half screen height) divided by the canvas scaleFactor. That is
            // half the screen in canvas units. The strict ">" keeps the earlier candidate on a
            // tie, so the top point wins equal distances.
            if (distanceMin > Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + (Vector2.up * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.height / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x), m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition))
            {
                posTargetDelta = Vector2.up * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.height / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x;
                distanceMin = Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + posTargetDelta, m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition);
            }
            if (distanceMin > Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + (Vector2.up * -TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.height / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x), m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition))
            {
                posTargetDelta = Vector2.up * -TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.height / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x;
                distanceMin = Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + posTargetDelta, m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition);
            }
            if (distanceMin > Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + (Vector2.right * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.width / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x), m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition))
            {
                posTargetDelta = Vector2.right * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.width / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x;
                distanceMin = Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + posTargetDelta, m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition);
            }
            if (distanceMin > Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + (Vector2.right * -TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.width / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x), m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition))
            {
                posTargetDelta = Vector2.right * -TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().rect.width / 2f * TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().localScale.x;
                distanceMin = Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + posTargetDelta, m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition);
            }

            // A width of 5 and a height equal to the distance make the pointer's length reach the
            // chosen point.
            m_arrowPointer.GetComponent<RectTransform>().sizeDelta = new Vector3(5, Vector2.Distance(TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + posTargetDelta, m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition));
            // SignedAngle from up to the origin-to-target vector turns the pointer's up axis
            // toward the target.
            m_arrowPointer.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.up, (TutorialHightlightWindSockSchool.Instance.transform.GetComponent<RectTransform>().anchoredPosition + posTargetDelta) - (m_arrowPointer.GetComponent<RectTransform>().anchoredPosition + new Vector2(-Screen.width / 2 / GetComponentInParent<Canvas>().scaleFactor, Screen.height / 2 / GetComponentInParent<Canvas>().scaleFactor) + GetComponent<RectTransform>().anchoredPosition)));

        }
        else
        {
            // With no highlight instance, a zero size makes the pointer invisible without
            // deactivating it.
            m_arrowPointer.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }
    }

    public void Show(float delayS = 1.0f)
    {
        // This cancels a pending delayed show, so repeated calls restart the delay. It stops every
        // coroutine on this component.
        StopAllCoroutines();
        StartCoroutine(_ShowWithDelayS(delayS));
    }

    /// <summary>
    /// Both the signed and the absolute value are stored. Update compares absolute angles, so -45
    /// and 45 set the same check. valueTimeToKeep is not read here.
    /// </summary>
    public void SetBestVMGTargeted(float valueBestVMGTWA, float valueTimeToKeep = 4, float valueAllowedVariation = 1.5f)
    {
        signedTargetBestVMGTWA = valueBestVMGTWA;
        targetBestVMGTWA = Mathf.Abs(valueBestVMGTWA);
        allowedVariationBestVMG = valueAllowedVariation;
    }

    public void SetLevelOfSuccess(float value)
    {
        // Fills the progress bar image; fillAmount is a 0 to 1 fraction.
        m_progressBarre.GetComponent<Image>().fillAmount = value;
    }

    /// <summary>
    /// This only deactivates the content. A delayed show already started by Show still runs and
    /// reactivates it.
    /// </summary>
    public void Hide()
    {
        if (m_tutorialTipContent != null)
            m_tutorialTipContent.SetActive(false);
    }

    private IEnumerator _ShowWithDelayS(float delayS)
    {
        // With a zero or negative delay, the content activates at once inside the StartCoroutine
        // call. Otherwise it waits the given seconds of scaled time.
        if (delayS > 0.0f) yield return new WaitForSeconds(delayS);

        if (m_tutorialTipContent != null)
            m_tutorialTipContent.SetActive(true);
    }
}
