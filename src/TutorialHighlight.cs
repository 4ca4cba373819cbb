/*
 * Shows a highlight by activating it and starting its arrow animation; hiding deactivates it only
 * once the arrow's stop callback runs.
 */
using UnityEngine;

public class TutorialHighlight : MonoBehaviour
{
	[SerializeField]
	protected MoveUIElementBackAndForth m_arrowAnim;

	public virtual void Show()
	{
		gameObject.SetActive(true);
		m_arrowAnim.Play();
	}

	public virtual void Hide()
	{
		m_arrowAnim.Stop(_OnStopped);
	}

	protected void _OnStopped()
	{
		gameObject.SetActive(false);
	}
}
