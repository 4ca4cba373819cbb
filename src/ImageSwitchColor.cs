/*
 * Sets the Image's color to one of two serialized colors from a boolean.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSwitchColor : ImageHelper {

    [SerializeField] private Color onColor;
    [SerializeField] private Color offColor;

    public void SetOn(bool isOn) {
        Image.color = isOn ? onColor : offColor;
    }
}
