/*
 * Lets a scene object open the shared disqualification popup, with the reason set in the Inspector
 * or one passed in. It also points the popup's stay and leave events at this object's own events.
 */
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common.Protocol;

public class DsqPopUpDialogProxy : MonoBehaviour
{
    [SerializeField]
    private DisqualificationReasons reason;

    [SerializeField]
    private UnityEvent OnStayClickExtraActions = new UnityEvent();
    [SerializeField]
    private UnityEvent OnLeaveClickExtraActions = new UnityEvent();

    public void ShowDialog()
    {
        ShowDialog(reason);
    }

    public void ShowDialog(DisqualificationReasons reason)
    {
        if(DsqPopUpDialog.Instance)
        {
            DsqPopUpDialog.Instance.Show(reason);
            // Clearing the listeners first means only the proxy that opened the dialog last
            // receives the button clicks, and repeated opens add no duplicates.
            DsqPopUpDialog.Instance.OnStayButtonClick.RemoveAllListeners();
            DsqPopUpDialog.Instance.OnStayButtonClick.AddListener(OnStayClickExtraActions.Invoke);
            DsqPopUpDialog.Instance.OnLeaveButtonClick.RemoveAllListeners();
            DsqPopUpDialog.Instance.OnLeaveButtonClick.AddListener(OnLeaveClickExtraActions.Invoke);
        }
        else
        {
            Debug.LogError("Make sure you have initialized PopUpDialog!");
        }
    }
}
