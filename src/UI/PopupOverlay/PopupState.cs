/*
 * Popup display states, with Hidden as the zero default.
 */
namespace UI.PopupOverlay{
	public enum PopupState{
		Hidden,
		Loading,
		Showing
	}
}
