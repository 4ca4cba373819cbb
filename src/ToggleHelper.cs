// System

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public abstract class ToggleHelper : MonoBehaviour
{
	private Toggle toggle = null;

	/// <summary>
	/// Looks up and caches the Toggle on first access, so it also works when called before Awake.
	/// </summary>
	public Toggle Toggle
	{
		get
		{
			if (toggle == null)
			{
				toggle = GetComponent<Toggle>();
			}

			return toggle;
		}
	}

	protected abstract void OnValueChanged(bool on);
	protected abstract bool GetDefault();

	/// <summary>
	/// With shouldDispatch false, the listener is detached around the isOn assignment so
	/// OnValueChanged does not run; true lets the change notify the subclass like a click.
	/// </summary>
	public virtual void ForceOn(bool isOn, bool shouldDispatch = false)
	{
		if (!shouldDispatch)
		{
			Toggle.onValueChanged.RemoveListener(OnValueChanged);
		}
		Toggle.isOn = isOn;
		if (!shouldDispatch)
		{
			Toggle.onValueChanged.AddListener(OnValueChanged);
		}
	}

	/// <summary>
	/// The default is applied before the listener is attached, so the initial state never triggers
	/// OnValueChanged; removing before adding prevents a double registration.
	/// </summary>
	private void Awake()
	{
		Toggle.isOn = GetDefault();

		Toggle.onValueChanged.RemoveListener(OnValueChanged);
		Toggle.onValueChanged.AddListener(OnValueChanged);
	}

	private void OnDestroy()
	{
		Toggle.onValueChanged.RemoveListener(OnValueChanged);
	}
}
