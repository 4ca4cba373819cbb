/*
 * Tests of the lobby's ranking screens and of the lobby panel's XP bar. Each test boots to the
 * lobby through Social.Lobby, posts the local player's scores on the simulated server, and builds
 * the screen from blank scene objects with one row placed under each list's content. It then shows
 * the screen, runs frames and reads rows and labels by field name. Shows is the shared check: it
 * waits for the row count and then keeps playing before it asserts. The XP test sets the bar's
 * width and the player's stored level and points directly, then samples the bar across its
 * animation.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Server;
using UnityEngine;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class RankingTests
	{
		/// <summary>
		/// Without includeInactive only active displayers count, in hierarchy order, so index 0 is
		/// the top row.
		/// </summary>
		static List<RacePanelRankingPlayerDisplayer> Rows(Component content)
		{
			return content.GetComponentsInChildren<RacePanelRankingPlayerDisplayer>().ToList();
		}

		/// <summary>Waits for the list to settle (rows are revealed a few per frame), then checks it.</summary>
		static void Shows(Tests.Support.GameRun run, Component content, int count, string firstRank, string label = "m_rankLabel")
		{
			// The result is not asserted: the count assert below reports the count that was
			// reached. The extra half second lets any rows past the count appear, so a list that
			// overshoots also fails.
			run.Until(() => Rows(content).Count == count);
			run.Run(0.5f);
			Assert.Equal(count, Rows(content).Count);
			Assert.Equal(firstRank, Social.Text(Rows(content)[0], label));
		}

		[Fact]
		public void GeneralRankingPagesTheSkillListWithThePlayersOwnRankThenTheChampionshipLists()
		{
			using (var run = Social.Lobby(true))
			{
				Social.Wait(run, () => PlayerManager.Instance.MNAInfos.IsValid);
				SocialServer.PostScore("LDB_elo", Social.Me, new Dictionary<string, object> { { "points", 211.0 } });
				var elo = Social.Make<EloRanking>("EloRanking", null, false);
				var content = Ui.Get<RectTransform>(elo, "generalRankingListContent");
				// The list's single row, placed under the content as the scene holds it.
				Social.Make<RacePanelRankingPlayerDisplayer>("Row", content);
				var screen = Social.Make<GeneralRankingScreen>("GeneralRankingScreen", null, false);
				Scenes.Set(screen, "rootContent", elo);
				Scenes.Set(screen, "menuScreen", Social.Make<LobbyMenuScreen>("LobbyMenuScreen", null, false));
				screen.gameObject.SetActive(true);

				screen.Show(false);
				// The first page shows 50 rows and the second page shows 11 starting at "51.", so
				// the skill list holds 61 players. The 211 points posted above put the player at
				// 16th.
				Shows(run, content, 50, "1.");
				Assert.Equal("Marie Tabarin", Social.Text(Rows(content)[0], "m_nameLabel"));
				var me = Ui.Get<RacePanelRankingPlayerDisplayer>(elo, "localPlayerPanel");
				Assert.True(me.gameObject.activeSelf);
				Assert.Equal("16.", Social.Text(me, "m_rankLabel"));
				Assert.Equal("page 1", Social.Text(elo, "m_labelPageNumber"));

				var next = Ui.Get<SpriteSwapButton>(elo, "m_btnPageNext");
				Assert.True(next.IsEnabled);
				next.Button.onClick.Invoke();
				Shows(run, content, 11, "51.");
				// Page 2 is the last page, so the next button turns off.
				Assert.False(next.IsEnabled);
				Assert.Equal("page 2", Social.Text(elo, "m_labelPageNumber"));

				// the championship: world, then the player's country, then the qualified players
				elo.Switch();
				Shows(run, content, 30, "1.");
				elo.SwitchTALRIRIXSection(true);
				Shows(run, content, 15, "1.");
				elo.SwitchTALRIRIXSection(false);
				Shows(run, content, 30, "1.");
				elo.ToggleQualifiedPlayoff();
				Shows(run, content, 5, "Marie Tabarin", "m_nameLabel");
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void ChallengeRankingPagesTheTopAndShowsThePlayersRankAndRacesAndThePanelShowsTheSeasonRank()
		{
			using (var run = Social.Lobby())
			{
				SocialServer.PostScore("LDB_Challenge.challengeId.2", Social.Me, new Dictionary<string, object> { { "points", 30.0 }, { "challengeId", 2 } });
				SocialServer.PostScore("LDB_talririx.season.1", Social.Me, new Dictionary<string, object> { { "points", 85.5 } });
				var ranking = Social.Make<LobbyMenuRanking>("LobbyMenuRanking", null, false);
				var content = Ui.Get<RectTransform>(ranking, "m_generalRankingListContent");
				Social.Make<RacePanelRankingPlayerDisplayer>("Row", content);
				var races = Ui.Get<RectTransform>(ranking, "m_personalRankingListContent");
				Social.Make<RacePanelRankingDisplayerRow>("RaceRow", races);
				Social.Make<TMPro.TextMeshProUGUI>("Label", Ui.Get<GameObject>(ranking, "m_emptyPersonalRankingContainer").transform);
				var challenge = PlayerManager.Instance.Challenges.First(c => c._id == 2);

				ranking.Show(LobbyMenuScreen.RaceInfo.FromChallenge(challenge));
				Social.Wait(run, () => !Ui.Get<GameObject>(ranking, "m_loadingIconGameObject").activeSelf);
				// Twenty rows per page: 20 on page 1 and 6 on page 2 make 26 entries.
				Shows(run, content, 20, "1.");
				Assert.Equal("page 1", Social.Text(ranking, "m_labelPageNumber"));
				// Only the first two characters are compared, because the label carries more after
				// the rank.
				Assert.Equal("15", Social.Text(ranking, "m_labelRankValue").Substring(0, 2));
				// The 30 points posted for challenge 2 are shown with one decimal.
				Assert.Equal("30.0", Social.Text(ranking, "m_labelPointValue"));
				// three races and the play slot, two per row
				Assert.Equal(2, races.GetComponentsInChildren<RacePanelRankingDisplayerRow>().Length);

				Ui.Get<SpriteSwapButton>(ranking, "m_btnPageNext").Button.onClick.Invoke();
				Shows(run, content, 6, "21.");
				Assert.Equal("page 2", Social.Text(ranking, "m_labelPageNumber"));

				// the lobby panel asks for the player's rank in the current season
				var panel = PlayerInfoHelper.Instance;
				panel.UpdateFromRanking();
				// The season leaderboard, with the 85.5 points posted, puts the player 6th.
				Assert.True(run.Until(() => Social.Text(panel, "talririxText") == "6"));
				Assert.Empty(run.Exceptions);
			}
		}

		/// <summary>A gain shown while an earlier one still animates starts from the level and XP given with it.</summary>
		[Fact]
		public void TheLobbyPanelsXPBarAnimatesAGainFromTheStateGivenWithIt()
		{
			using (var run = Social.Lobby())
			{
				// the panel's bar, 200 wide; the levels take 100, 200, 400 XP, ...
				var bar = PlayerInfoHelper.Instance.XPBar;
				Scenes.Set(bar, "m_baseWidth", 200f);
				var fill = Ui.Get<RectTransform>(bar, "m_barTransform");
				var level = Ui.Get<TMPro.TextMeshProUGUI>(bar, "m_labelLevel");
				// the player's level 2 with 300 XP, which the bar shows once its animation is done
				var xp = Singleton<GameSparksManager>.Instance.playerDetails.XP;
				xp.level = 2;
				xp.points = 300;

				// a gain of 40 from level 0 still animates when 200 more come from level 2 with 100 XP
				Assert.True(bar.Refresh(0, 10, 40));
				run.Run(0.1f);
				Assert.True(bar.Refresh(2, 100, 200));
				Assert.Equal("2", level.text);
				// The second gain restarts from level 2 with 100 XP. Level 2 takes 400 XP, so the
				// width is 100 / 400 × 200 = 50.
				Assert.Equal(50f, fill.rect.width, 1);
				run.Run(0.15f);
				Assert.Equal("2", level.text);
				Assert.InRange(fill.rect.width, 51f, 149f);
				run.Run(1f);
				Assert.Equal("2", level.text);
				// The bar ends on the stored 300 XP: 300 / 400 × 200 = 150.
				Assert.Equal(150f, fill.rect.width, 1);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
