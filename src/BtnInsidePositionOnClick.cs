using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random=UnityEngine.Random;

/// <summary>
/// This component will two position on clicked effect to all the child components.
/// </summary>
[RequireComponent(typeof(Selectable))]
public class BtnInsidePositionOnClick : MonoBehaviour
	, IPointerDownHandler
	, IPointerUpHandler
{
	[SerializeField] private Vector2 positionOffset = new Vector2 (0, -2); // Position distance (top and bottom).
	
	/// <summary>
	/// Holds children only; the root's own transform is not moved.
	/// </summary>
	private RectTransform[] insideRects; // The Clone Objects position offset.
	private Vector2 [] originalPositions; // Original Objects position.
	
	// Start is called before the first frame update
	void Start()
	{
		// Start runs once, so children added later do not get the press offset.
		insideRects = gameObject.GetComponentsInChildrenOnly<RectTransform>();
		if(insideRects.Length > 0) // We found some objects that needed to get moved with pointer event.
		{
			// All the original pos of each objects.
			originalPositions = new Vector2[insideRects.Length];
			var i = 0;
			foreach (var r in insideRects)
			{
				// Index i only moves past non-root entries, so originalPositions lines up with
				// insideRects when the root is excluded.
				if(r.gameObject != gameObject)
				{
					originalPositions[i++] = r.anchoredPosition;
				}
			}
		}else // We didn't find sub components to move. Disable this component.
		{
			enabled = false;
		}
	}
	
	// Check if the current game object can toggle this ui prefab gmaeobject setting from an active / inactive game object and if this script is active.
	bool IsActive
	{
		get
		{
			// Made sure it will disable the effects when UI Button interactable.
			var btn = gameObject.GetComponent<Button>();
			// Non-interactable buttons show no press shift; a Selectable that is not a Button
			// always counts as active.
			if (btn != null && !btn.interactable)
			{
				return false;
			}

			return true;
		}
	}
	
	// Pointer Is Pressing Position Effect.
	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		// Will not toggle on effect if ui prefab is not Active.
		if (!IsActive)
		{
			return;
		}
		// Adding value to change the get prepared for down position.
		for (var i = 0; i < insideRects.Length; i++)
		{
			var pos = originalPositions[i];
			// The offset is applied to the stored original, not the current position, so repeated
			// downs never build up.
			pos = positionOffset + pos;
			insideRects[i].anchoredPosition = pos;
		}
	}

	// Set back to original position when pointer is up.
	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		// Will not toggle off effect if ui prefab is not Active.
		if (!IsActive)
		{
			return;
		}
		// Reset positions to be ready for next pointer event.
		for (var i = 0; i < insideRects.Length; i++)
		{
			insideRects[i].anchoredPosition = originalPositions[i];
		}
	}
}
