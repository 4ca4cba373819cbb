/*
 * Gives static access to the system clipboard: the first SetText or GetText creates one board
 * object and reuses it for all later calls. In the getter that board is an AndroidBoard, which
 * calls static setText and getText on a Java class. EditorBoard reads and writes Unity's
 * GUIUtility.systemCopyBuffer.
 */
using UnityEngine;

public class UniClipboard
{
    static IBoard _board;
    static IBoard board
    {
        get
        {
            // Lazy creation means the Java class is bound on first use, not when the type loads.
            if (_board == null)
            {
                _board = new AndroidBoard();
            }
            return _board;
        }
    }

    public static void SetText(string str)
    {
        var b = board;
        if (b == null) return;
        Debug.Log("SetText");

        b.SetText(str);
    }

    public static string GetText()
    {
        var b = board;
        if (b == null) return null;

        return b.GetText();
    }
}

/// <summary>
/// Unity Editor用
/// </summary>
class EditorBoard : IBoard
{
    public void SetText(string str)
    {
        GUIUtility.systemCopyBuffer = str;
    }

    public string GetText()
    {
        return GUIUtility.systemCopyBuffer;
    }
}

/// <summary>
/// Android用
/// </summary>
class AndroidBoard : IBoard
{
    /// <summary>
    /// Bound when the board is constructed, so a missing Java class fails on the first clipboard
    /// call.
    /// </summary>
    AndroidJavaClass cb = new AndroidJavaClass("jp.ne.donuts.uniclipboard.Clipboard");

    public void SetText(string str)
    {
        Debug.Log("Set Text At AndroidBoard: " + str);
        cb.CallStatic("setText", str);
    }

    public string GetText()
    {
        return cb.CallStatic<string>("getText");
    }
}
