/*
 * Shows a text on the sibling TextMeshProUGUI and clears it after delay seconds through Invoke;
 * disabling the object clears it at once.
 */
using UnityEngine;
using TMPro;


[RequireComponent(typeof(TextMeshProUGUI))]
public class EmptyTextAfterDelay : MonoBehaviour
{

	private TextMeshProUGUI UItext;
	[SerializeField]
	public int delay = 5;

	private void Awake()
	{
		UItext = GetComponent<TextMeshProUGUI>();
	}

	public void SetText( string newText )
	{
		UItext.text = newText;
		Invoke("EmptyText", delay);
	}

	private void EmptyText()
	{
		UItext.text = "";
	}

	void OnDisable()
	{
		EmptyText();
	}

}
