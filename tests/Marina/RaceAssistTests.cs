/*
 * Runs the lobby race assistances screen against the help manager: helps are selected and paid
 * with tokens, and what was bought is read back through HasNavHelper and the layline length.
 * BuildAssistances, passed to ToLobby, sets s_screen, which Item reads, so it must run before any
 * Item call.
 */
using UnityEngine;
using Xunit;
using static Tests.Marina.MarinaRun;
using Tests.Support;

namespace Tests.Marina
{
	public class RaceAssistTests
	{
		/// <summary>
		/// Shared by Item and the test, and replaced by each BuildAssistances call.
		/// </summary>
		static LobbyRaceAssistances s_screen;

		/// <summary>The race assistances screen of the lobby with its five helps.</summary>
		static void BuildAssistances()
		{
			s_screen = Scenes.Blank<LobbyRaceAssistances>("LobbyRaceAssistances");
			Item("timeToStart").type = NavHelpType.TIME_TO_LINE;
			Item("layline").type = NavHelpType.LONG_LAYLINES;
			Item("vmg").type = NavHelpType.AUTO_BEST_VMG;
			Item("wind").type = NavHelpType.WINDSHADOW_DISPLAY;
			Item("improvedView").type = NavHelpType.IMPROVED_2D_VIEW;
			// the race cards and ranking screens it points at are other screens of the lobby
			foreach (string other in new[] { "m_raceEventDisplayer", "m_racePermanentDisplayer", "m_lobbyMenuInfoManager", "m_racePersonalRankingScreen" })
			{
				Object.DestroyImmediate(Ui.Get<Component>(s_screen, other).gameObject);
				Scenes.Set(s_screen, other, null);
			}
			Graphics(s_screen.gameObject);
		}

		static RaceAssistItem Item(string field) { return Ui.Get<RaceAssistItem>(s_screen, field); }

		static bool Has(NavHelpType help) { return NavigationHelpManager.Instance.HasNavHelper(help); }

		[Fact]
		public void HelpsAreBoughtWithTokensOneFreeMakesAllFiveCostThreeAndTheRaceGetsThem()
		{
			// Three tokens and nothing else, as the count of 0 after buying all helps shows.
			using (var run = ToLobby(s => s["balance"] = Balance(0, 0, 3, 0), BuildAssistances))
			{
				// the server's daily regatta gives the time to the line free
				global::Services.GameSparks.ResponseGetRoomAccessConfirmation access = null;
				// Challenge 2's access carries the freeHelps passed to Show; with them the time to
				// line help is free and granted before anything is bought.
				Singleton<PlayerManager>.Instance.GetChallengeAccess(2, null, r => access = r);
				Assert.True(run.Until(() => access != null, 5f));
				bool started = false;
				s_screen.Show(() => started = true, access.freeHelps);
				run.Run(8f);
				Assert.True(Item("timeToStart").IsFree);
				Assert.True(Has(NavHelpType.TIME_TO_LINE));
				Assert.False(Has(NavHelpType.LONG_LAYLINES));

				s_screen.SelectAll();
				// With one help free, selecting all spends the 3 tokens at once.
				Assert.Equal(0, CurrenciesManager.Instance.NumTokens);
				s_screen.OnStart();
				Assert.True(run.Until(() => started, 5f));
				Assert.Equal(0, ServerData.GetGSData("balance").GetInt("tokens"));
				Assert.True(Has(NavHelpType.ALL));
				// With every help bought a layline of 200 comes back as 170; after the next Show
				// without long laylines it comes back as 15.
				Assert.Equal(170, NavigationHelpManager.Instance.GetLaylineLength(200f));

				// the next race, with no token left: no help is given
				started = false;
				// Shown again with no free helps and no tokens left, clicking a help opens
				// noTokenPopup and buys nothing.
				s_screen.Show(() => started = true, null);
				s_screen.ClickOnItem(Item("layline"));
				Assert.True(Ui.Get<GameObject>(s_screen, "noTokenPopup").activeSelf);
				Assert.False(Item("layline").IsBought);
				Assert.False(Has(NavHelpType.LONG_LAYLINES));
				Assert.Equal(15, NavigationHelpManager.Instance.GetLaylineLength(200f));
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
