/*
 * Nudges the attached Slider's value by a given step. The Slider clamps the result to its own
 * range.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class RaceEditorSlider : MonoBehaviour
{
    private Slider slider;

    #region Functions

    #region MonoBehaviour
    private void Awake()
    {
        slider = GetComponent<Slider>();
    }
    #endregion MonoBehaviour

    public void IncrementSliderValue(float increment)
    {
        slider.value += increment;
    }
    #endregion Functions
}
