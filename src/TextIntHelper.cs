/*
 * Shows an assigned integer as text; the property is write-only.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
public class TextIntHelper : TextHelper {
    public int Int
    {
        set
        {
            TextMeshProUGUI.text = value.ToString();
        }
    }
}
