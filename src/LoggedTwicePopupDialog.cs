/// <summary>
/// Popup that adds no members of its own to the simple popup base.
/// </summary>
public class LoggedTwicePopupDialog : SimplePopupDialog<LoggedTwicePopupDialog> { }
