/*
 * Runs the game twice on one data folder. The first run signs in a guest and reaches the lobby
 * with settings, languages and challenges loaded. The second run starts on the folder the first
 * wrote and must reach the lobby with no guest button, as the same user id.
 */
using System.IO;
using GameSparks.Core;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Boot
{
	public class BootTests
	{
		[Fact]
		public void FirstRunSignsInAGuestAndASecondRunSignsTheSamePlayerIn()
		{
			string userId, data;
			using (var run = GameRun.ToLobby())
			{
				// Kept so the second run starts on the same saved state.
				data = run.DataFolder;
				var player = Singleton<GameSparksManager>.Instance.playerDetails;
				Assert.True(GS.Authenticated);
				userId = player.UserId;
				Assert.False(string.IsNullOrEmpty(userId));
				Assert.True(Singleton<GameManager>.Instance.SceneController.IsInLobbyScene);
				Assert.True(Singleton<NetworkManager>.Instance != null);
				Assert.True(Singleton<TranslationManager>.Instance.SupportedLanguages.Count > 0);
				Assert.True(File.Exists(Path.Combine(data, "SerializableServerSettings")));
				Assert.NotEmpty(Singleton<PlayerManager>.Instance.Challenges);
				Assert.Empty(run.Exceptions);
				Application.Quit();
			}
			using (var again = GameRun.Start(data))
			{
				Assert.True(again.Until(() => Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded, 60f));
				Assert.False(Scenes.GuestButtonShown);
				Assert.Equal(userId, Singleton<GameSparksManager>.Instance.playerDetails.UserId);
				Assert.Empty(again.Exceptions);
			}
		}
	}
}
