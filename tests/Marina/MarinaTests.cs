/*
 * Drives the marina screens through their buttons and popups, then checks both the local managers
 * and the server copy of the balance and boats after each step. Each test starts from ToLobby with
 * a seeded balance or boats, moves to the marina with ToMarina, and opens the customer view with
 * ToCustomer before tapping upgrade buttons. Star looks up boat 40 again at each use, so every
 * check reads that boat's current upgrade state and levels.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Marina.MarinaRun;
using Tests.Support;

namespace Tests.Marina
{
	public class MarinaTests
	{
		/// <summary>
		/// Clicks a new lobby marina button, then waits up to 20 seconds for the marina scene, its
		/// manager and the current boat decoration all to exist, failing the test otherwise; one
		/// more second is run before the test reads labels.
		/// </summary>
		static Tests.Support.GameRun ToMarina(Tests.Support.GameRun run)
		{
			new GameObject("MarinaButton").AddComponent<LobbyMarinaButton>().OnClick();
			Assert.True(run.Until(() => GameManager.Instance.SceneController.IsInMarinaScene && MarinaManager.Instance != null && MarinaManager.Instance.CurrentBoatDecoration != null, 20f));
			run.Run(1f);
			return run;
		}

		/// <summary>The boat customer view, on the tab of this panel.</summary>
		static void ToCustomer(Tests.Support.GameRun run, MarinaCustomPanels panel)
		{
			// Fails unless the display status reaches BoatCustomer within 5 seconds.
			MarinaScene.Screens.GoToCustomer(panel);
			Assert.True(run.Until(() => MarinaScene.Screens.StatusDisplay == MarinaBoatCustomToggle.DisplayStatus.BoatCustomer, 5f));
			run.Run(0.5f);
		}

		/// <summary>
		/// Clicks the button held in the upgrade button's m_button field, not the upgrade component
		/// itself.
		/// </summary>
		static void Tap(MarinaButtonUpgrade button) { Ui.Click(Ui.Get<SpriteSwapButton>(button, "m_button")); }

		/// <summary>
		/// Asserts the popup is shown before its OK button is pressed, so a popup that never opened
		/// fails here.
		/// </summary>
		static void Confirm(PopupPurchaseConfirmation popup)
		{
			Assert.True(popup.Visible);
			Ui.Click(Ui.Get<SpriteSwapButton>(popup, "m_buttonOk"));
		}

		static string Label(object owner, string field) { return Ui.Get<TextMeshProUGUI>(owner, field).text; }

		/// <summary>
		/// Indexes m_pontoons with the manager's current Index, so it follows GoToNextPontoon and
		/// GoToPreviousPontoon.
		/// </summary>
		static MarinaPontoon Pontoon { get { return Ui.Get<List<MarinaPontoon>>(MarinaManager.Instance, "m_pontoons")[MarinaManager.Instance.Index]; } }

		static string BoatName { get { return Ui.Get<TextMeshProUGUI>(MarinaManager.Instance, "m_boatNameMarina").text; } }

		static BoatSetupData Star { get { return BoatsListManager.Instance.GetBoatSetupData(40); } }

		[Fact]
		public void TheBoatsListIsShownABoatIsChosenAnUpgradeIsStartedThenSpedUpWithCredits()
		{
			// The seeded balance holds 50 credits and 500 gold, as the later 40 credits and 400
			// gold after paying 10 and 100 show.
			using (var run = ToLobby(s => s["balance"] = Balance(50, 500, 0, 0), MarinaScene.Register))
			{
				// Boat 40 is Star and 41 is Laser; GetBoatSetupDataList(true) holds only Star and
				// GetBoatSetupDataList(false) only Laser.
				Assert.Equal(new[] { 40, 41 }, BoatsListManager.Instance.Boats.Select(b => b.BoatId));
				Assert.Equal(new[] { "Star" }, BoatsListManager.Instance.GetBoatSetupDataList(true).Select(b => b.Name));
				Assert.Equal(new[] { "Laser" }, BoatsListManager.Instance.GetBoatSetupDataList(false).Select(b => b.Name));
				ToMarina(run);

				Assert.Equal("Star", BoatName);
				MarinaManager.Instance.GoToNextPontoon();
				Assert.Equal("Laser", BoatName);
				// The decoration panel is hidden on Laser's pontoon and shown again on Star's.
				Assert.False(Ui.Get<GameObject>(MarinaManager.Instance, "m_decorationPanel").activeSelf);
				MarinaManager.Instance.GoToPreviousPontoon();
				Assert.Equal("Star", BoatName);
				Assert.True(Ui.Get<GameObject>(MarinaManager.Instance, "m_decorationPanel").activeSelf);

				// the customer view opens on the tab asked for
				ToCustomer(run, MarinaCustomPanels.Upgrade);
				Assert.Equal(new[] { true, false, false }, MarinaScene.Tabs.Select(t => t.activeSelf));

				// start: the popup tells the price and the time, the gold is paid and the timer runs
				Tap(MarinaScene.UpgradeUpwind);
				var purchase = Ui.Get<MarinaPopupPurchaseUpgradeConfirmation>(MarinaScene.UpgradeUpwind, "m_popupPurchaseConfirmation");
				Assert.Equal("100", Label(purchase, "m_labelPrice"));
				Assert.Equal("5 min", Label(purchase, "m_labelHours"));
				Confirm(purchase);
				run.Run(1f);
				Assert.True(Star.IsUpgrading);
				// The upgrade lasts 5 minutes, or 300 s; after one second of running, the
				// remaining time lies between 290 and 300.
				Assert.InRange(Star.RemainingTimeS, 290, 300);
				// 500 gold minus the 100 price leaves 400, both locally and in the server balance.
				Assert.Equal(400, CurrenciesManager.Instance.NumGold);
				Assert.Equal(400, ServerData.GetGSData("balance").GetInt("gold"));
				Assert.True(Ui.Get<GameObject>(Pontoon, "m_wipRoot").activeSelf);

				// speed up: the popup tells the credits for the time left, the level comes at once
				Tap(MarinaScene.SpeedUp);
				var end = Ui.Get<MarinaPopupEndUpgradeConfirmation>(MarinaScene.SpeedUp, "m_popupEndConfirmation");
				// The end popup's price is read only after 0.2 s of running.
				run.Run(0.2f);
				// The speed-up costs 10 credits for the time left; 50 minus 10 leaves the 40
				// checked below.
				Assert.Equal("10", Label(end, "m_labelPrice"));
				Confirm(end);
				run.Run(1f);
				Assert.False(Star.IsUpgrading);
				// One upwind level makes the boat level 1, and the server's first boat record
				// carries upwindLevel 1.
				Assert.Equal(1, Star.UpwindLevel);
				Assert.Equal(1, Star.Level);
				Assert.Equal(40, CurrenciesManager.Instance.NumCredits);
				Assert.Equal(40, ServerData.GetGSData("balance").GetInt("credits"));
				Assert.Equal(1, ServerData.GetGSDataList("boats")[0].GetInt("upwindLevel"));
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void AnUpgradeWhoseTimeIsUpEndsFreeAndOneWithoutTheGoldOpensTheShop()
		{
			// Taken once, so the seeded upgrade start is measured from the same time.
			long now = NowMs;
			using (var run = ToLobby(s =>
			{
				s["balance"] = Balance(5, 50, 0, 0);
				// The first seeded boat is Star, put into an upgrading state on its downwind
				// level.
				var star = (Dictionary<string, object>)((List<object>)s["boats"])[0];
				star["status"] = "upgrading";
				// Started 600000 ms ago with a 300000 ms duration, the upgrade ended 300000 ms
				// ago, so HasAnUpgradeReady is true and boat 40 is the highest level boat with an
				// upgrade.
				star["upgrade"] = new Dictionary<string, object> { { "characteristic", "downwindLevel" }, { "start", now - 600000 }, { "duration", 300000 } };
			}, MarinaScene.Register))
			{
				Assert.True(BoatsListManager.Instance.HasAnUpgradeReady);
				Assert.Equal(40, BoatsListManager.Instance.HighestLevelBoatWithUpgrade);
				ToMarina(run);
				Assert.Equal("Star", BoatName);
				Assert.True(Ui.Get<GameObject>(Pontoon, "m_wipRoot").activeSelf);

				// the time is up: no price to pay, the level comes
				ToCustomer(run, MarinaCustomPanels.Upgrade);
				Tap(MarinaScene.SpeedUp);
				run.Run(1f);
				// A finished upgrade ends without the end popup showing and without paying, so the
				// credits stay at 5.
				Assert.False(Ui.Get<MarinaPopupEndUpgradeConfirmation>(MarinaScene.SpeedUp, "m_popupEndConfirmation").Visible);
				Assert.False(Star.IsUpgrading);
				Assert.Equal(1, Star.DownwindLevel);
				Assert.Equal(1, Star.Level);
				Assert.Equal(5, ServerData.GetGSData("balance").GetInt("credits"));

				// the next level costs 200 gold: the shop opens on gold, nothing is started
				Tap(MarinaScene.UpgradeUpwind);
				Confirm(Ui.Get<MarinaPopupPurchaseUpgradeConfirmation>(MarinaScene.UpgradeUpwind, "m_popupPurchaseConfirmation"));
				run.Run(1f);
				Assert.True(CurrenciesManager.Instance.IsShopOpen);
				Assert.False(Star.IsUpgrading);
				Assert.Null(ServerData.GetGSDataList("boats")[0].GetGSData("upgrade"));
				Assert.Equal(50, ServerData.GetGSData("balance").GetInt("gold"));
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
