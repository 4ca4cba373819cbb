using TMPro;
using UnityEngine;

/// <summary>
/// Lobby entry of the sailing school: lessons finished over lessons, whether all are done, and
/// whether the school's crate is still to be claimed.
/// </summary>
public class SchoolButton : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_labelProgress = null;
	[SerializeField]
	private GameObject m_iconDone = null;
	[SerializeField]
	private GameObject m_iconCanReward = null;

	private void OnEnable()
	{
		SetDisplay();
	}

	public void SetDisplay()
	{
		int numLessons = 0;
		int numFinished = 0;
		TutorialManager tutorialManager = TutorialManager.Instance;
		if (tutorialManager != null && tutorialManager.mission_finished_list != null)
		{
			// 1 marks a finished lesson.
			foreach (int finished in tutorialManager.mission_finished_list)
			{
				++numLessons;
				if (finished == 1)
				{
					++numFinished;
				}
			}
		}

		if (m_labelProgress != null)
		{
			m_labelProgress.text = numFinished + " / " + numLessons;
		}
		if (m_iconDone != null)
		{
			m_iconDone.SetActive(numLessons > 0 && numFinished == numLessons);
		}
		if (m_iconCanReward != null)
		{
			// Same flag as the school window: cleared once the crate has been claimed.
			m_iconCanReward.SetActive(PlayerPrefs.GetInt("Unlocked_can_school", 0) == 0);
		}
	}
}
