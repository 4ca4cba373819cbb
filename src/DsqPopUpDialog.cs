/*
 * Singleton disqualification popup that shows or hides a root object and a translated message
 * chosen by the disqualification reason. Its stay and leave events are raised through the two
 * InvokeOn methods, and DsqPopUpDialogProxy replaces their listeners each time it opens the
 * dialog.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

public class DsqPopUpDialog : Singleton<DsqPopUpDialog>
{
    [SerializeField]
    private GameObject rootObject;
    [SerializeField]
    private TextMeshProUGUI messageText;

    public UnityEvent OnStayButtonClick = new UnityEvent();
    public UnityEvent OnLeaveButtonClick = new UnityEvent();

    public bool Visible
    {
        get
        {
            // Reports false rather than throwing when no root object is assigned.
            return rootObject != null && rootObject.activeSelf;
        }
    }

    public void Show(DisqualificationReasons reason)
    {
        // Each UI reference is checked on its own, so a missing root or text only skips its own
        // step.
        if(rootObject)
        {
            rootObject.SetActive(true);
        }
        if(messageText)
        {
            switch (reason)
            {
                case DisqualificationReasons.StartTimeout:
                    messageText.text = Singleton<TranslationManager>.Instance.Get("dsqpopup_dns");
                break;

                case DisqualificationReasons.PenaltyRecoveryTimeout:
                    messageText.text = Singleton<TranslationManager>.Instance.Get("dsqpopup_recoverytimeout");
                break;

                case DisqualificationReasons.MaximumPenaltiesExceeded:
                    messageText.text = Singleton<TranslationManager>.Instance.Get("dsqpopup_toomanypenalties");
                break;

                case DisqualificationReasons.ExcludedFromChallenge:
                    messageText.text = Singleton<TranslationManager>.Instance.Get("dsqpopup_excluded");
                break;
                // An unmapped reason logs an error and clears the text, so a message from an
                // earlier Show does not stay on screen.
                default:
                    Debug.LogError("Unknown disqualification reason");
                    messageText.text = string.Empty;
                break;
            }
        }
    }

    public void Hide()
    {
        if(rootObject)
        {
            rootObject.SetActive(false);
        }
    }

    public void InvokeOnStayListeners()
    {
        if (OnStayButtonClick != null)
        {
            OnStayButtonClick.Invoke();
        }
    }

    public void InvokeOnLeaveListeners()
    {
        if (OnLeaveButtonClick != null)
        {
            OnLeaveButtonClick.Invoke();
        }
    }
}
