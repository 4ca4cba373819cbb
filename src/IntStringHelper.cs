/*
 * Converts between text and integers for event wiring: parsed text goes out as an int, and ints go
 * out as strings.
 */
using UnityEngine;

public class IntStringHelper : MonoBehaviour {
    [SerializeField] private UnityEventInt intParsed = new UnityEventInt();
	[SerializeField] private UnityEventString intSet = new UnityEventString();

    public void SetText(string text)
    {
        // Text that does not parse as an int, such as empty or "12a", raises no event.
        if(int.TryParse(text, out int intValue))
        {
            intParsed.Invoke(intValue);
        }
    }

	public void SetInt(int value)
	{
		intSet.Invoke(value.ToString());
	}
}
