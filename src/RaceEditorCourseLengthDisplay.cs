/*
 * Shows the course's total distance on a label, using the value returned by Validate(false) on the
 * data manager, and dims the panel when there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RaceEditor;


public class RaceEditorCourseLengthDisplay : Singleton<RaceEditorCourseLengthDisplay>
{
    [SerializeField]
    private CanvasGroup m_canvasGroup;
    [SerializeField]
    private TextMeshProUGUI m_label;

    public void Refresh()
    {
        if(RaceEditorDataManager.Instance == null)
        {
            _SetValue(float.NaN);
            return;
        }

        // Asks the data manager for the course length with the false flag and shows the result.
        _SetValue(RaceEditorDataManager.Instance.Validate(false));
    }

    public void Clear()
    {
        _SetValue(float.NaN);
    }

    private void _SetValue(float length)
    {
        // NaN, zero or negative lengths show a dash at quarter opacity.
        if (float.IsNaN(length) || length <= 0f)
        {
            m_label.text = "Race course total distance : -";
            m_canvasGroup.alpha = 0.25f;
            return;
        }

        m_label.text = string.Format("Race course total distance : {0}m", length.ToString("0.0"));
        m_canvasGroup.alpha = 1f;
    }
}
