/*
 * Shows or hides parts of the tutorial UI and remembers each chosen visibility in a flag. Each
 * setter updates its flag and its object at once. Setup reapplies every remembered flag to the
 * objects that are assigned and sets whether the camera and skip buttons are enabled. The instance
 * is published while enabled.
 */
using UnityEngine;

public class TutorialUI : MonoBehaviour
{
	[SerializeField] private SpriteSwapButton m_cameraButton = null;
	[SerializeField] private SpriteSwapButton m_skipButton = null;
	[SerializeField] private GameObject m_conditionsPanelTuto;
	[SerializeField] private GameObject RightPart;
	[SerializeField] private GameObject Allures;
	[SerializeField] private GameObject buttonRightTack;
	[SerializeField] private GameObject buttonRightTrim;
	[SerializeField] private GameObject buttonRightSail;


	/// <summary>
	/// Defaults: the conditions panel and allures are hidden, and the right part with its tack,
	/// trim and sail buttons is shown, until a setter changes them.
	/// </summary>
	private bool m_setConditions = false;
	private bool m_setAllures = false;
	private bool m_setRightPart = true;
	private bool m_setTack = true;
	private bool m_setTrim = true;
	private bool m_setSail = true;

	public static TutorialUI Instance { get; private set; }

	private void OnEnable()
	{
		Instance = this;
	}

	private void OnDisable()
	{
		// Cleared on any disable, even if another instance has since taken over.
		Instance = null;
	}

    public void SetConditionPanelTuto(bool value)
    {
        m_setConditions = value;
        m_conditionsPanelTuto.SetActive(value);
    }

	public void SetRightPart(bool value)
	{
		m_setRightPart = value;
		RightPart.SetActive(value);
	}

	public void SetAllures(bool value)
	{
		m_setAllures = value;
		Allures.SetActive(value);
	}

	public void SetButtonRightTack(bool value)
	{
		m_setTack = value;
		buttonRightTack.SetActive(value);
	}

	public void SetButtonRightTrim(bool value)
	{
		m_setTrim = value;
		buttonRightTrim.SetActive(value);
	}

	public void SetButtonRightSail(bool value)
	{
		m_setSail = value;
		buttonRightSail.SetActive(value);
	}

	/// <summary>
	/// The setters use their object without a null check, whereas Setup skips unassigned ones.
	/// </summary>
	public void Setup(bool shouldEnableCameraButton, bool shouldEnableSkipButton)
	{
		if (m_cameraButton)
		{
			m_cameraButton.IsEnabled = shouldEnableCameraButton;
		}

		if (m_skipButton)
		{
			m_skipButton.IsEnabled = shouldEnableSkipButton;
		}

        if (m_conditionsPanelTuto)
        {
            m_conditionsPanelTuto.SetActive(m_setConditions);
        }
		if (RightPart)
		{
			RightPart.SetActive(m_setRightPart);
		}
		if (Allures)
		{
			Allures.SetActive(m_setAllures);
		}
		if (buttonRightTack)
		{
			buttonRightTack.SetActive(m_setTack);
		}
		if (buttonRightTrim)
		{
			buttonRightTrim.SetActive(m_setTrim);
		}
		if (buttonRightSail)
		{
			buttonRightSail.SetActive(m_setSail);
		}
	}
}
