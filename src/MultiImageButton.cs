/*
 * Extends the UI Button so that a state change tints every active Graphic on the target graphic's
 * parent and below, not just the target graphic. DoStateTransition picks the color for the new
 * state, and ColorTween cross-fades each cached Graphic toward that color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MultiImageButton : Button
{
    //-------------------------------------------------------------
    public MultiImageButton() { }

    //-------------------------------------------------------------
    protected Graphic[] Graphics
    {
        get
        {
            // The array is collected once, on first use, and never refreshed, so graphics added
            // later are not tinted. This needs targetGraphic to be set and to have a parent.
            if (m_graphics == null)
            {
                m_graphics = targetGraphic.transform.parent.GetComponentsInChildren<Graphic>();
            }
            return m_graphics;
        }
    }

    //-------------------------------------------------------------
    Graphic[] m_graphics;

    //-------------------------------------------------------------
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        Color tintColor;
        switch (state)
        {
            case SelectionState.Normal:
                tintColor = colors.normalColor;
                break;
            case SelectionState.Highlighted:
                tintColor = colors.highlightedColor;
                break;
            case SelectionState.Pressed:
                tintColor = colors.pressedColor;
                break;
            case SelectionState.Disabled:
                tintColor = colors.disabledColor;
                break;
            case SelectionState.Selected:
                tintColor = colors.selectedColor;
                break;
            default:
                // Any other state is tinted black.
                tintColor = Color.black;
                break;
        }

        // An inactive object starts no fade. When the object is active, only ColorTint is handled,
        // and any other transition mode throws.
        if (gameObject.activeInHierarchy)
        {
            switch (transition)
            {
                case Transition.ColorTint:
                    // The multiplier scales all four channels, so a value of 2 doubles each
                    // channel, alpha included.
                    ColorTween(tintColor * colors.colorMultiplier, instant);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }

    //-------------------------------------------------------------
    private void ColorTween(Color targetColor, bool instant)
    {
        // This check comes before Graphics is read, because that getter dereferences
        // targetGraphic.
        if (targetGraphic == null)
        {
            return;
        }

        var graphics = Graphics;

        foreach (var graphic in graphics)
        {
            // An instant transition uses a zero duration. The two true flags make the fade ignore
            // time scale and include alpha.
            graphic.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
        }
    }
}
