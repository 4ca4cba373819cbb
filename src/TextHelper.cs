/*
 * Base for components that drive a TextMeshProUGUI on the same object. The component is looked up
 * on first use and cached, and SetText replaces the whole text.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
public abstract class TextHelper : MonoBehaviour {
    private TMPro.TextMeshProUGUI text;

    protected TMPro.TextMeshProUGUI TextMeshProUGUI => text != null ? text : (text = GetComponent<TMPro.TextMeshProUGUI>());

    public void SetText(string text)
    {
        TextMeshProUGUI.text = text;
    }

}
