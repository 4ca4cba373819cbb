/*
 * Copies Unity log messages into a scrollable text, with buttons to turn auto-scrolling to the
 * bottom on or off and to stop or restart receiving messages. Registration with
 * Application.logMessageReceived is done by the owning console and by ChangeLogging. Each button
 * label names the action its next press will perform.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NetworkConsoleLogView : MonoBehaviour
{
    public TextMeshProUGUI LogText;

    public ScrollRect LogScrollView;

    public TextMeshProUGUI FocusChangeButtonText;

    public TextMeshProUGUI LogChangeButtonText;

    private bool focusBottom;

    private bool isLogging = true;

    private void Awake()
    {
        FocusChangeButtonText.text = this.focusBottom ? "Free focus" : "Focus bottom";

        LogChangeButtonText.text = this.isLogging ? "Stop logging" : "Start logging";
    }

    public void RegisterLogCallback()
    {
        Application.logMessageReceived += this.Log;
    }

    public void UnregisterLogCallback()
    {
        Application.logMessageReceived -= this.Log;
    }

    /// <summary>
    /// Stack trace and type are ignored. Once the text is longer than 15000 characters, as many
    /// characters as the new message has are removed from the front before appending, which keeps
    /// the size near that limit. A normalized vertical position of 0 scrolls the view to the
    /// bottom.
    /// </summary>
    public void Log(string logText, string stackTrace, LogType type)
    {
        string msg = "\n" + logText;
        if (this.LogText.text.Length > 15000)
        {
            string log = this.LogText.text.Remove(0, msg.Length);
            this.LogText.text = log;
        }

        this.LogText.text += msg;
        if (this.focusBottom)
        {
            this.LogScrollView.verticalNormalizedPosition = 0f;
        }
    }

    public void ClearLog()
    {
        // Replaces all logged text with a fixed heading instead of leaving it empty.
        this.LogText.text = "ConsoleLog";
    }

    public void ChangeFocusPoint()
    {
        this.focusBottom = !this.focusBottom;
        this.FocusChangeButtonText.text = this.focusBottom ? "Free focus" : "Focus bottom";
    }

    public void ChangeLogging()
    {
        this.isLogging = !this.isLogging;
        this.LogChangeButtonText.text = this.isLogging ? "Stop logging" : "Start logging";
        if (this.isLogging)
        {
            this.RegisterLogCallback();
        }
        else
        {
            this.UnregisterLogCallback();
        }
    }
}
