/*
 * Relays the QualityManager proper-game-experience flag to two inspector events, one with the
 * value and one with its negation, pushing the current value on enable and following changes until
 * disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ProperGameExperienceHud : MonoBehaviour
{
	[SerializeField]
    private UnityEventBool onIsProperGameExperiencedChanged = new UnityEventBool();
	[SerializeField]
	private UnityEventBool onIsProperGameExperiencedChangedReversed = new UnityEventBool();

    private void OnEnable()
	{
        if (Singleton<QualityManager>.Instance == null)
            return;
            
        // Invoked before subscribing so listeners start in the current state instead of waiting
        // for the next change.
        IsProperGameExperiencedChanged(Singleton<QualityManager>.Instance.IsProperGameExperience);
        Singleton<QualityManager>.Instance.OnIsProperGameExperienceChanged += IsProperGameExperiencedChanged;
    }

    private void OnDisable()
    {
        if (Singleton<QualityManager>.Instance == null)
            return;

        Singleton<QualityManager>.Instance.OnIsProperGameExperienceChanged -= IsProperGameExperiencedChanged;
    }

    private void IsProperGameExperiencedChanged(bool isProperGameExperienced)
    {
        onIsProperGameExperiencedChanged.Invoke(isProperGameExperienced);
		onIsProperGameExperiencedChangedReversed.Invoke(!isProperGameExperienced);
    }
}
