/*
 * Shows and hides an end-of-mission panel whose mission text is set separately, and picks one of
 * two medal objects by the current language. Awake registers the singleton only when none exists
 * yet.
 */
using TMPro;
using UnityEngine;

public class EndScreenMissionManager : Singleton<EndScreenMissionManager>
{
    [SerializeField] private GameObject rootObject = null;
    [SerializeField] private TextMeshProUGUI textMission = null;

    [SerializeField] private GameObject medalFR;
    [SerializeField] private GameObject medalEN;

    private void Awake()
    {
        if (!Singleton<EndScreenMissionManager>.Instance)
        {
            Singleton<EndScreenMissionManager>.Init();
        }
    }

    public void SetTextMission(string value)
    {
        if (textMission != null)
        {
            textMission.text = value;
        }
    }
    
    /// <summary>
    /// Falls back to the English medal when no TranslationManager exists; only French selects the
    /// FR medal.
    /// </summary>
    public void Show()
    {
        var isFrench = false;
        if (Singleton<TranslationManager>.Instance)
        {
            isFrench = Singleton<TranslationManager>.Instance.CurrentLanguage == SystemLanguage.French;
        }
        medalFR.SetActive(isFrench);
        medalEN.SetActive(!isFrench);
        rootObject.SetActive(true);
    }
    
    public void Hide()
    {
        rootObject.SetActive(false);
    }
}
