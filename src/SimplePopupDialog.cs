/*
 * Base for singleton popups that track a visible flag and fire serialized UnityEvents when shown,
 * hidden or clicked. A blocking flag makes Hide ignore calls until a button set through SetButton
 * clears it. Subclasses fill texts with SetText and wire buttons with SetButton before calling
 * Show.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SimplePopupDialog<T> : Singleton<T> where T : SimplePopupDialog<T>
{
    [SerializeField] UnityEvent onClick = new UnityEvent();
    [SerializeField] UnityEvent onShow = new UnityEvent();
    [SerializeField] UnityEvent onHide = new UnityEvent();

    protected bool blocking = false;
    protected bool m_isVisible = false;

    public virtual bool Visible
    {
        get
        {
            return m_isVisible;
        }
        protected set
        {
            m_isVisible = value;
        }
    }

    [ContextMenu("Debug Show")]
    public virtual void Show()
    {
        // Show and Hide act only on a change of state, so repeated calls fire no events twice.
        if (!Visible)
        {
            Visible = true;
            onShow.Invoke();
        }

    }

    [ContextMenu("Debug Hide")]
    public virtual void Hide()
    {
        // While blocking, Hide does nothing; only the SetButton wrapper, which clears the flag
        // first, can close the popup.
        if (Visible && !blocking)
        {
            Visible = false;
            onHide.Invoke();
        }
    }

    [ContextMenu("Debug Click")]
    public void Click()
    {
        onClick.Invoke();
    }

    protected void SetText(TextMeshProUGUI uiText, string text)
    {
        if (uiText != null)
        {
            uiText.text = text;
        }
    }

    protected void SetButton(Button uiButton, System.Action clickAction)
    {
        if (uiButton != null)
        {
            if (clickAction != null)
            {
                // Earlier listeners are dropped so each button runs only the latest action.
                uiButton.onClick.RemoveAllListeners();
                uiButton.onClick.AddListener(() => { 
                    clickAction();
                    blocking = false; 
                    Hide();
                });
            }
            else
            {
                // A null action hides the button entirely rather than leaving it inert.
                uiButton.gameObject.SetActive(false);
            }
        }
    }
    public event UnityAction OnClick
    {
        add
        {
            onClick.AddListener(value);
        }
        remove
        {
            onClick.RemoveListener(value);
        }
    }
}
