/*
 * Checks that a push token asked for before sign-in is written to persistent data and, once a
 * guest signs in, stored on the server player as pushId. It also checks that the analytics manager
 * exists but is disabled, and that it takes events without throwing.
 */
using System.IO;
using GameSparks.Server;
using UnityEngine;
using Xunit;

namespace Tests.Services
{
	public class PushAndAnalyticsTests
	{
		[Fact]
		public void ThePushTokenIsRegisteredWithGameSparksOnceThePlayerIsSignedIn()
		{
			using (var run = ServicesRun.Boot())
			{
				// asked for before anyone is signed in: the token waits for the sign-in
				Singleton<FirebaseManager>.Instance.RegisterForPushNotifications();
				run.Run(2f);
				Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "firebase_messaging_token")));
				Assert.True(run.Until(() =>
				{
					// Presses the guest button whenever it shows and no one is authenticated,
					// until player details arrive or 30 seconds pass.
					if (Scenes.GuestButtonShown && !GameSparks.Core.GS.Authenticated) Scenes.PressGuestButton();
					return Singleton<GameSparksManager>.Instance.playerDetails != null;
				}, 30f));
				string userId = Singleton<GameSparksManager>.Instance.playerDetails.UserId;
				Assert.True(run.Until(() => GameSparksServer.FindPlayer(userId).GetString("pushId") != null, 3f));
				// The server's pushId must match the token file's text exactly.
				Assert.Equal(File.ReadAllText(Path.Combine(Application.persistentDataPath, "firebase_messaging_token")), GameSparksServer.FindPlayer(userId).GetString("pushId"));

				// analytics: made with the other managers and idle, as it sets no platform
				Assert.NotNull(Singleton<AnalyticsManager>.Instance);
				Assert.False(Singleton<AnalyticsManager>.Instance.enabled);
				Singleton<AnalyticsManager>.Instance.OnCreditsBought("p1", 1.99f, "credits_100", "EUR");
				Singleton<AnalyticsManager>.Instance.OnPrivateRaceStarted(40, 4);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
