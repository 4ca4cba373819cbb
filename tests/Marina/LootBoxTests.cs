/*
 * Tests the loot can slots. BuildCans adds four slot displayers, the opening screen and the
 * early-open popup to the lobby scene, and keeps the slots in s_slots for the test to drive. The
 * account has 50 credits and four slots: a locked can, a can that is already ready, and two empty
 * ones. The test opens the ready can for free and collects its gains. It then starts the locked
 * can's three-hour unlock, opens it early for 20 credits, and compares the final balance with the
 * server's.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Tests.Marina.MarinaRun;
using Tests.Support;

namespace Tests.Marina
{
	public class LootBoxTests
	{
		/// <summary>
		/// This is set only when BuildCans runs as the lobby builder, so it stays null until
		/// ToLobby has loaded the lobby.
		/// </summary>
		static LootBoxDisplayer[] s_slots;

		/// <summary>The lobby's can slots, the can opening screen and the early opening popup, wired as the
		/// scene wires their buttons.</summary>
		static void BuildCans()
		{
			// Each slot is parented under the displayer list and given the child components the
			// slot uses (button, canvas group, image) before the list receives its displayers.
			// Auto then sets up graphics and activates it.
			var cans = Scenes.Blank<LootBoxesDisplayer>("LootBoxes");
			s_slots = new LootBoxDisplayer[4];
			for (int i = 0; i < 4; i++)
			{
				var go = new GameObject("Slot" + i, typeof(RectTransform));
				go.transform.SetParent(cans.transform, false);
				var slot = s_slots[i] = go.AddComponent<LootBoxDisplayer>();
				Scenes.Set(slot, "parent", cans);
				Scenes.Wire(slot, 0);
				Ui.Get<GameObject>(slot, "container").AddComponent<SpriteSwapButton>();
				Ui.Get<GameObject>(slot, "openButton").AddComponent<CanvasGroup>();
				Ui.Get<GameObject>(slot, "haloSpe").AddComponent<Image>();
			}
			Scenes.Set(cans, "displayers", s_slots);
			Auto(cans);

			var screen = Scenes.Blank<LootBoxOpenScreen>("LootBoxOpenScreen");
			// There is one gain entry per good type, in the order listed. Each entry has its own
			// container holding the count label, the model, the up anchor and an active spawner.
			screen.gainsContainer = new[] { VirtualGoodType.credits, VirtualGoodType.gold, VirtualGoodType.tokens, VirtualGoodType.stickers }.Select(type =>
			{
				var container = new GameObject("Gain_" + type, typeof(RectTransform), typeof(LayoutElement), typeof(CanvasGroup));
				container.transform.SetParent(screen.transform, false);
				var gain = new LootboxGainStruct { container = container, type = type };
				gain.numLabel = new GameObject("Num", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
				gain.modelRenderer = new GameObject("Model", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
				gain.upAnchor = (RectTransform)new GameObject("Up", typeof(RectTransform)).transform;
				gain.spawner = Scenes.Blank<AttractedObjectSpawner>("Spawner", container.transform);
				gain.spawner.gameObject.SetActive(true);
				foreach (var c in new Component[] { gain.numLabel, gain.modelRenderer, gain.upAnchor }) c.transform.SetParent(container.transform, false);
				return gain;
			}).ToArray();
			screen.container.AddComponent<CanvasGroup>();
			// Hiding the screen calls OnQuitPopup, and the popup's confirm button calls EarlyOpen.
			Ui.Get<UnityEvent>(screen, "onHide").AddListener(screen.OnQuitPopup);
			Auto(screen);

			var early = Scenes.Blank<EarlyOpenPopupDialog>("EarlyOpenPopupDialog");
			Ui.Get<Button>(early, "confirmButton").onClick.AddListener(early.EarlyOpen);
			Auto(early);
		}

		static string Text(object owner, string field) { return Ui.Get<TextMeshProUGUI>(owner, field).text; }

		/// <summary>Taps the can until every gain is out.</summary>
		static void Reveal(Tests.Support.GameRun run)
		{
			var screen = LootBoxOpenScreen.Instance;
			// The loop taps at most ten times, running 1.5 seconds after each tap, and stops once
			// the back button shows. Otherwise it ends after about 15 seconds of play.
			for (int i = 0; i < 10 && !Ui.Get<GameObject>(screen, "backButton").activeSelf; i++)
			{
				screen.ClickOnLootbox();
				run.Run(1.5f);
			}
		}

		[Fact]
		public void SlotsComeFromThePlayerACanReadyOpensWithItsGainsAndAStartedOneOpensEarlyForItsSpeedUpPrice()
		{
			// This is captured before boot. The second can's ts is one second earlier, and with
			// time 1 it is expected to be ready; the first can has no ts and is expected to be
			// locked.
			long now = NowMs;
			using (var run = ToLobby(s =>
			{
				s["balance"] = Balance(50, 0, 0, 0);
				s["slots"] = new List<object>
				{
					new Dictionary<string, object> { { "canId", "win1" }, { "time", 3 } },
					new Dictionary<string, object> { { "canId", "win2" }, { "time", 1 }, { "ts", now - 1000 } },
					new Dictionary<string, object>(), new Dictionary<string, object>()
				};
			}, BuildCans))
			{
				Assert.Equal(new[] { LootBoxState.locked, LootBoxState.ready, LootBoxState.empty, LootBoxState.empty }, s_slots.Select(d => d.data.state));
				Assert.Equal("3h", Text(s_slots[0], "timerDuration"));

				// the ready can: opened free, its gains shown one by one and added
				s_slots[1].OnButtonClick();
				run.Run(1.5f);
				Reveal(run);
				// Only gains whose up anchor is active count as shown, so credits are absent for
				// this can.
				var shown = LootBoxOpenScreen.Instance.gainsContainer.Where(g => g.upAnchor.gameObject.activeSelf).ToDictionary(g => g.type, g => g.numLabel.text);
				Assert.Equal(new Dictionary<VirtualGoodType, string> { { VirtualGoodType.gold, "x200" }, { VirtualGoodType.tokens, "x2" }, { VirtualGoodType.stickers, "x2" } }, shown);
				LootBoxOpenScreen.Instance.OnCloseWithAnim();
				run.Run(2f);
				Assert.False(LootBoxOpenScreen.Instance.Visible);
				Assert.Equal(200, CurrenciesManager.Instance.NumGold);
				Assert.Equal(2, CurrenciesManager.Instance.NumTokens);
				Assert.Equal(LootBoxState.empty, s_slots[1].data.state);
				Assert.Empty(ServerData.GetGSDataList("slots")[1].BaseData);

				// the locked can starts unlocking: three hours to go, 20 credits to open it now
				s_slots[0].OnButtonClick();
				run.Run(1f);
				Assert.Equal(LootBoxState.unlocked, s_slots[0].data.state);
				Assert.Matches(@"^(3h 00m 00s|2h 59m \d\ds)$", Text(s_slots[0], "timerDuration"));
				Assert.Equal("20", Text(s_slots[0], "openButtonPrice"));
				// The stored unlock end is in milliseconds: 3 × 3,600,000 = 10,800,000, with a
				// minute of slack below it for the time the run took.
				Assert.InRange(ServerData.GetGSDataList("slots")[0].GetLong("ts").Value - NowMs, 3 * 3600000L - 60000, 3 * 3600000L);

				s_slots[0].OnButtonClick();
				Assert.True(EarlyOpenPopupDialog.Instance.Visible);
				Assert.Equal("20", Text(EarlyOpenPopupDialog.Instance, "confirmPrice"));
				Ui.Click(Ui.Get<Button>(EarlyOpenPopupDialog.Instance, "confirmButton"));
				run.Run(1.5f);
				// Confirming the early open leaves 50 - 20 = 30 credits.
				Assert.Equal(30, CurrenciesManager.Instance.NumCredits);
				Reveal(run);
				// the second can shows its gains: the screen's fade-out on the first close is undone
				Assert.Equal(1f, LootBoxOpenScreen.Instance.container.GetComponent<CanvasGroup>().alpha);
				LootBoxOpenScreen.Instance.OnCloseWithAnim();
				run.Run(2f);
				// Balances are compared through their ToString text, first against the expected
				// totals and then against the server's balance.
				Assert.Equal(new CurrenciesBalance(30, 300, 3, 3).ToString(), CurrenciesManager.Instance.PlayerBalance.ToString());
				Assert.Equal(CurrenciesManager.Instance.PlayerBalance.ToString(), new CurrenciesBalance(ServerData.GetGSData("balance")).ToString());
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
