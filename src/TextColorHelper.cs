/*
 * Sets the text color either from an on/off flag or to any given color.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextColorHelper : TextHelper {

    [SerializeField] private Color onColor;
    [SerializeField] private Color offColor;

    public void SetOn(bool value)
    {
        SetColor(value ? onColor : offColor);
    }

	public void SetColor(Color color)
	{
		TextMeshProUGUI.color = color;
	}
}
