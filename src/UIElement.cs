using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// When attached to a GameObject, stores open/close states
/// </summary>
[DisallowMultipleComponent]
public class UIElement : MonoBehaviour
{
	/// <summary>
	/// Current state
	/// </summary>
	public bool				IsOpen		{ get; private set; } = false;

	/*
	 * Event callbacks
	 */

	[SerializeField] private UnityEvent onOpen = new UnityEvent();
	[SerializeField] private UnityEvent onClose = new UnityEvent();
	[SerializeField] private UnityEvent onReset = new UnityEvent();
	public event UnityAction OnOpen
	{
		add { this.onOpen.AddListener(value); }
		remove { this.onOpen.RemoveListener(value); }
	}
	public event UnityAction OnClose
	{
		add { this.onClose.AddListener(value); }
		remove { this.onClose.RemoveListener(value); }
	}
	public event UnityAction OnReset
	{
		add { this.onReset.AddListener(value); }
		remove { this.onReset.RemoveListener(value); }
	}

	/// <summary>
	/// Open or close
	/// </summary>
	public void OpenClose(bool open)
	{
		if (open)
		{
			Open();
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// Open element
	/// </summary>
	public void Open()
	{
		IsOpen = true;
		gameObject.SetActive(true);
		Reset();
		onOpen.Invoke();
	}

	/// <summary>
	/// Close element
	/// </summary>
	public void Close()
	{
		IsOpen = false;
		gameObject.SetActive(false);
		Reset();
		onClose.Invoke();
	}

	/// <summary>
	/// Reset state
	/// </summary>
	public void Reset()
	{
		onReset.Invoke();
	}
}
