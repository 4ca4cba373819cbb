/*
 * Blinks the TextMeshPro label on this object between two colors, starting from colorOut each time
 * the component is enabled.
 */
using UnityEngine;
using TMPro;

public class BlinkingTextColor : MonoBehaviour
{
    float state;
    TextMeshProUGUI text;

    public Color colorIn;
    public Color colorOut;

    private void OnEnable()
    {
        text = GetComponent<TextMeshProUGUI>();
        state = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (text != null)
        {
            state += Time.deltaTime * 2f;
            // A full in-and-out cycle lasts about 3.14 seconds.
            text.color = Color.Lerp(colorIn, colorOut, (Mathf.Cos(state) + 1f) / 2);
        }
    }
}
