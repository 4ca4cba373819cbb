/*
 * One entry in the mission list: it shows a lesson's title and description, a done or to-do icon,
 * and half alpha when locked, and it eases its scale up while selected. LobbyMissionManager calls
 * Init with the lesson's 1-based index and state, calls LessonSelected to highlight it, and reads
 * its title, description and color to fill its mission card. A click reports the index back to
 * that manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InfoMissionSelector : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI TitleLesson;
    [SerializeField] private TextMeshProUGUI DecriptionLesson;
    [SerializeField] private Color colorTextNormal = new Color(0.26953125f, 0.26953125f, 0.26953125f);
    
    [SerializeField] private Image Background;
    [SerializeField] private Image IconToDoCheck;
    [SerializeField] private Image IconAccomplished;
    [SerializeField] private Color colorSelected;

    private CanvasGroup m_canvasGroup;
    private LobbyMissionManager lobbyMissionManager;
    private int indexLesson;

    float scaleToSet = 1;
    float maxScaleValue = 1.04f;

    //Scaling effect
    private void Update()
    {
        // Steps x and y toward scaleToSet at 0.5 per second, clamped to [1, maxScaleValue], so
        // growing from 1 to 1.04 takes about 0.08 s; z stays 1.
        if (transform.localScale.x < scaleToSet)
        {
            transform.localScale = new Vector3( Mathf.Clamp(transform.localScale.x + 0.5f * Time.deltaTime,1,maxScaleValue),
                                                Mathf.Clamp(transform.localScale.y + 0.5f * Time.deltaTime,1,maxScaleValue), 1);
        }
        if (transform.localScale.x > scaleToSet)
        {
            transform.localScale = new Vector3( Mathf.Clamp(transform.localScale.x - 0.5f * Time.deltaTime,1,maxScaleValue),
                                                Mathf.Clamp(transform.localScale.y - 0.5f * Time.deltaTime, 1, maxScaleValue), 1);
        }
    }

    public void Init(LobbyMissionManager lobbyMissionManager, int indexLesson, bool isUnlocked, bool isWinned)
    {
        this.lobbyMissionManager = lobbyMissionManager;
        this.indexLesson = indexLesson;
        IconAccomplished.gameObject.SetActive(isWinned);
        IconAccomplished.GetComponent<RectTransform>().anchoredPosition = new Vector2(-65, 0);
        IconToDoCheck.gameObject.SetActive(!isWinned);
        IconToDoCheck.GetComponent<RectTransform>().anchoredPosition = new Vector2(-65, 0);

        // Init needs a CanvasGroup on this object; the lock state only changes its alpha, and
        // nothing in this class blocks clicks on locked lessons.
        m_canvasGroup = GetComponent<CanvasGroup>();
        m_canvasGroup.alpha = isUnlocked ? 1 : 0.5f;
    }

    public void LessonSelected(bool isSelected)
    {
        if (isSelected)
        {
            scaleToSet = maxScaleValue;
            TitleLesson.color = Color.white;
            Background.color = colorSelected;
        }
        else
        {
            scaleToSet = 1;
            TitleLesson.color = colorTextNormal;
            Background.color = Color.white;
        }
    }

    /// <summary>
    /// With takeLocalisationString true and a TranslatedText on the field, returns its translation
    /// id; otherwise the visible text.
    /// </summary>
    public string GetNameLesson(bool takeLocalisationString = false)
    {
        if (takeLocalisationString && TitleLesson.GetComponent<TranslatedText>())
        {
            return TitleLesson.GetComponent<TranslatedText>().GetTranslationId();
        }
        else
        {
            return TitleLesson.text;
        }        
    }

    public string GetDescriptionLesson(bool takeLocalisationString = false)
    {
        if (takeLocalisationString && DecriptionLesson.GetComponent<TranslatedText>())
        {
            return DecriptionLesson.GetComponent<TranslatedText>().GetTranslationId();
        }        
        else
        {            
            return DecriptionLesson.text;
        }        
    }


    /// <summary>
    /// The selection tint, which the card uses for its colored corner.
    /// </summary>
    public Color GetColorLesson()
    {
        return colorSelected;
    }

    /// <summary>
    /// Sends the 1-based index given to Init.
    /// </summary>
    public void OnClick()
    {
        lobbyMissionManager.SelectedLesson(indexLesson);
    }
}
