using UnityEngine;

/// <summary>
/// Singleton, sets the cursor appearance
/// </summary>
public class CursorManager : Singleton<CursorManager> {
    [SerializeField] 
    Texture2D cursorHandSprite;

    //---------------------------------------------------------------
    // Misc.
    //---------------------------------------------------------------
    /// <summary>
    /// Shows the hand cursor.
    /// </summary>
    public void ShowHandCursor() {
        // Software mode keeps the custom texture on every platform; the hotspot is the top-left
        // corner. Nothing changes while this object is inactive.
        if(this.gameObject.activeInHierarchy) Cursor.SetCursor(cursorHandSprite, Vector2.zero, CursorMode.ForceSoftware);
    }

    /// <summary>
    /// Shows the default cursor.
    /// </summary>
    public void ShowDefaultCursor() {
        // A null texture restores the system cursor.
        if(this.gameObject.activeInHierarchy) Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
    //---------------------------------------------------------------
}
