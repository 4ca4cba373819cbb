/*
 * Checks two lobby screens in a running game: the loading overlay must cover the lobby while it
 * builds and then hide, and pressing race info for a challenge already joined must open the
 * ranking screen. Each test plays frames on the simulated clock and ends with nothing thrown or
 * faulted.
 */
using System;
using Tests.Rooms;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
	public class LobbyScreensTests
	{
		[Fact]
		public void TheLoadingOverlayCoversTheLobbyWhileItLoadsThenFadesOut()
		{
			LobbyLoadingScreen overlay = null;
			Action lobby = null;
			using (var run = GameRun.Start())
			{
				lobby = EngineSettings.SceneBuilders[Scenes.Lobby];
				// The lobby's scene builder is wrapped so the overlay is made in the same scene
				// load, right after the lobby's own objects; the builder is captured in lobby
				// first so the wrapper does not call itself.
				EngineSettings.SceneBuilders[Scenes.Lobby] = () => { lobby(); overlay = Social.Make<LobbyLoadingScreen>("LobbyLoadingScreen"); };
				Social.Wait(run, () => overlay != null);
				var canvas = Ui.Get<CanvasGroup>(overlay, "m_canvasGroup");
				run.Run(2f);
				Assert.True(canvas.gameObject.activeSelf && canvas.alpha == 1f && canvas.blocksRaycasts);

				// The overlay must stay fully shown and blocking until Boot signs in and the lobby
				// counts as loaded; only then may it fade out within three seconds.
				Social.Boot(run);
				Social.Wait(run, () => !canvas.gameObject.activeSelf, 3f);
				Assert.Equal(0f, canvas.alpha);
				Assert.False(canvas.blocksRaycasts);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void TheInfoOfARaceAlreadySailedOpensOnItsPodium()
		{
			using (var run = RoomsRun.ToLobby(RoomsRun.Challenge(14, "Always", 8)))
			{
				var screen = LobbyMenuScreen.Instance;
				var ranking = Ui.Get<LobbyMenuRanking>(screen, "m_rankingScreen");
				Social.Make<RacePanelRankingPlayerDisplayer>("Row", Ui.Get<RectTransform>(ranking, "m_generalRankingListContent"));
				Social.Make<RacePanelRankingDisplayerRow>("RaceRow", Ui.Get<RectTransform>(ranking, "m_personalRankingListContent"));
				// Records challenge 14 as joined, the same id pressed next, so the press takes the
				// ranking path instead of the info screen.
				PlayerPrefs.SetInt("ChallengeIDJoined_0", 14);

				screen.OnRaceInfoPressed(14);
				run.Run(1f);
				Assert.True(ranking.gameObject.activeSelf);
				Assert.False(Ui.Get<GameObject>(screen, "raceInfoScreen").activeSelf);
				Assert.Empty(RoomsRun.Faults(run));
			}
		}
	}
}
