/*
 * Popup priority levels in ascending order, with Low as the zero default.
 */
namespace UI.PopupOverlay{
	public enum PopupPriority{
		Low,
		Normal,
		High
	}
}
