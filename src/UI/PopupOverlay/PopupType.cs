/*
 * Popup kinds numbered from 0, with None as the zero default.
 */
namespace UI.PopupOverlay{
	public enum PopupType{
		None,
		Welcome,
		NewBoat,
		Notifications,
		FullBidons,
		BoatUpgrading,
		RegisterInvite,
		RegisterConfirm,
		Splashscreen
	}
}
