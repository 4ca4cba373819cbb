/*
 * Opens the shared leave-regatta popup and sends its stay and leave clicks to this object's own
 * events, which are set up in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class LeaveRegattaPopupProxy : MonoBehaviour
{
    [SerializeField]
    private UnityEvent OnStayClickExtraActions = new UnityEvent();
    [SerializeField]
    private UnityEvent OnLeaveClickExtraActions = new UnityEvent();

    public void ShowDialog()
    {
        if (LeaveRegattaPopup.Instance)
        {
            LeaveRegattaPopup.Instance.Show();
            // Listeners are cleared before adding, so only the proxy that opened the popup last
            // responds, and repeated opens do not stack duplicate handlers.
            LeaveRegattaPopup.Instance.OnStayButtonClick.RemoveAllListeners();
            LeaveRegattaPopup.Instance.OnStayButtonClick.AddListener(OnStayClickExtraActions.Invoke);
            LeaveRegattaPopup.Instance.OnLeaveButtonClick.RemoveAllListeners();
            LeaveRegattaPopup.Instance.OnLeaveButtonClick.AddListener(OnLeaveClickExtraActions.Invoke);
        }
        else
        {
            Debug.LogError("Make sure you have initialized LeaveRegattaPopup!");
        }
    }
}
