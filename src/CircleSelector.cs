/*
 * Marks one circle as active or inactive by showing one of two child containers, and on click asks
 * the scroll controller to go to this circle's sibling index unless the circle is already active.
 */
using UnityEngine;

public class CircleSelector : MonoBehaviour {

	[SerializeField]
	WindowsScrollController scrollContainer;
	[SerializeField]
	GameObject circleActivatedContainer;
	[SerializeField]
	GameObject circleDesactivedContainer;

	bool state;

	public void OnClick()
	{
		if (!state)
		{
			scrollContainer.ClickOnCircle(transform.GetSiblingIndex());
		}
	}

	/// <summary>
	/// SetActivated only touches the containers when the state changes, so this re-applies the
	/// stored state on every enable.
	/// </summary>
	private void OnEnable()
	{
		if (state)
		{
			circleActivatedContainer.SetActive(true);
			circleDesactivedContainer.SetActive(false);
		}
		else
		{
			circleActivatedContainer.SetActive(false);
			circleDesactivedContainer.SetActive(true);
		}
	}

	public void SetActivated(bool activate)
	{
		if (state != activate)
		{
			state = activate;

			if (activate)
			{
				circleActivatedContainer.SetActive(true);
				circleDesactivedContainer.SetActive(false);
			}
			else
			{
				circleActivatedContainer.SetActive(false);
				circleDesactivedContainer.SetActive(true);
			}
		}
	}
}
