/*
 * Singleton confirmation popup for leaving a regatta. It shows or hides a root object and raises
 * its stay and leave events through the two InvokeOn methods, whose listeners
 * LeaveRegattaPopupProxy fills in.
 */
using UnityEngine;
using UnityEngine.Events;

public class LeaveRegattaPopup : Singleton<LeaveRegattaPopup>
{
    [SerializeField]
    private GameObject rootObject;

    public UnityEvent OnStayButtonClick = new UnityEvent();
    public UnityEvent OnLeaveButtonClick = new UnityEvent();

    public bool Visible
    {
        get
        {
            // False when no root object is assigned, so callers need no null check.
            return rootObject != null && rootObject.activeSelf;
        }
    }

    public void Show()
    {
        if (rootObject)
        {
            rootObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (rootObject)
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
