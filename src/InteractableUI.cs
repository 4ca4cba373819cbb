/*
 * Tracks whether the pointer is over or pressed on each instance, and reports through a static
 * property whether any instance is. The shared instance array is rebuilt on every enable and
 * disable, and is filled lazily if it is still empty when queried.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InteractableUI :
	MonoBehaviour,
	IPointerEnterHandler,
	IPointerExitHandler,
	IPointerDownHandler
{
	public static InteractableUI[] Cache = null;

	public static bool ShouldResetIfMultitouch = true;

	private bool m_isDown;
	private bool m_isOver;

	/// <summary>
	/// Returns whether are any active & cached UI elements are pressed down or hovered over.
	/// </summary>
	public static bool IsPointerDownOrOver
	{
		get
		{
			var cache = Cache ?? (Cache = FindObjectsOfType<InteractableUI>());
			var length = cache != null ? cache.Length : 0;
			for (int i = 0; i < length; i++)
			{
				var obj = cache[i];
				// Destroyed instances compare equal to null and are skipped.
				if (obj == null) { continue; }
				if (obj.IsOver || obj.IsDown) { return true; }
			}
			return false;
		}
	}

	public bool IsDown => m_isDown;
	public bool IsOver => m_isOver;

	void OnEnable()
	{
		Cache = FindObjectsOfType<InteractableUI>();
	}

	void OnDisable()
	{
		m_isOver = false;
		m_isDown = false;
		Cache = FindObjectsOfType<InteractableUI>();
	}

	void Update()
	{
		if (ShouldResetIfMultitouch && Input.touchCount > 1)
		{
			m_isOver = false;
			m_isDown = false;
		}
		else if (Input.touchCount == 0)
		{
			// Runs on every frame with no touches reported, as with mouse input, so IsDown stays
			// true only while a touch is present.
			m_isDown = false;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		m_isOver = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		m_isOver = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		m_isDown = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_isDown = false;
	}
}
