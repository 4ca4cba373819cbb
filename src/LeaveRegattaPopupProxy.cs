using UnityEngine;
using UnityEngine.Events;

public class LeaveRegattaPopupProxy : MonoBehaviour
{
    [SerializeField]
    private UnityEvent OnStayClickExtraActions = new UnityEvent();
    [SerializeField]
    private UnityEvent OnLeaveClickExtraActions = new UnityEvent();

    /// <summary>
    /// Adds listeners on every show without removing them, so repeated shows run the extra actions
    /// more than once.
    /// </summary>
    public void ShowDialog()
    {
        if (LeaveRegattaPopup.Instance)
        {
            LeaveRegattaPopup.Instance.Show();
            LeaveRegattaPopup.Instance.OnStayButtonClick.AddListener(OnStayClickExtraActions.Invoke);
            LeaveRegattaPopup.Instance.OnLeaveButtonClick.AddListener(OnLeaveClickExtraActions.Invoke);
        }
        else
        {
            Debug.LogError("Make sure you have initialized LeaveRegattaPopup!");
        }
    }
}
