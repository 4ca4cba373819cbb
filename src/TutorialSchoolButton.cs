/*
 * Launches a numbered tutorial school lesson on click, or restarts the whole mission when flagged
 * as a repeat button. Without a tutorial manager it is disabled on wake and, if it has a canvas
 * group, dimmed to half alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialSchoolButton : MonoBehaviour
{
	[SerializeField] private Button m_button;
	[SerializeField] private CanvasGroup m_canvasGroup;

	[SerializeField] private bool isRepeatMission = false;
	

	[Tooltip("School tuto lesson number between 1 and 10")]
	[SerializeField] private int m_tutorialSchoolNum = 1;

	private void Awake()
	{
		bool tuto = TutorialManager.Instance != null;

		m_button.interactable = tuto;
		if (m_canvasGroup)
		{
			m_canvasGroup.alpha = tuto ? 1f : 0.5f;
		}
	}

	/// <summary>
	/// Changes the lesson that later clicks launch.
	/// </summary>
	public void SetMission(int numMission)
	{
		m_tutorialSchoolNum = numMission;
	}

	public void OnClick()
	{
		if (TutorialManager.Instance != null)
		{
            if (isRepeatMission)
            {
				TutorialManager.Instance.RestartWholeMission();
			} 
            else 
				TutorialManager.Instance.LaunchSchool(m_tutorialSchoolNum);
		}
	}
}
