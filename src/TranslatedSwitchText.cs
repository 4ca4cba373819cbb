/*
 * Swaps between the inherited translation id and an off-state id, then translates again.
 */
using UnityEngine;

public class TranslatedSwitchText : TranslatedText
{
	[SerializeField] private string offTranslationId = string.Empty;
	
	public void SetOn(bool value)
	{
		id = value ? translationId : offTranslationId;
		
		Translate();
	}
}
