/*
 * Button handler that, when a tutorial manager exists, pushes the inspector-set state and
 * head-wind data into it and then launches it.
 */
using UnityEngine;

public class SandboxPlayButton : MonoBehaviour
{
	[SerializeField] private string assetBundleName;
	[SerializeField] private TutorialManager.StateData forcedState;
	[SerializeField] private TutorialManager.HeadWindData forcedWindData;
	public void OnClick()
	{
		if (TutorialManager.Instance != null)
		{
			TutorialManager.Instance.OverrideConfig(forcedState, forcedWindData);
			TutorialManager.Instance.Launch(null, false, true);
		}
	}
}
