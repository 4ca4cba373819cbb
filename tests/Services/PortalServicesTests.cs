/*
 * Tests for the portal web-service layer, run on a booted game with ServicesRun.Boot. Each test
 * starts calls through Service or ServiceManager, reads back the URL the newest caller built, and
 * uses run.Until or run.Run to wait for the callbacks. The tests cover the forgot-password form,
 * replies decoded by their headers, an XML sign-in chain, the top-ranking cache window, cached
 * posts told apart by body, and each service's field order and checksum. One test writes its own
 * reply files under the run's data folder and points EngineSettings.WebRoot at them, so later
 * calls in that test read those files.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Services
{
	/// <summary>
	/// The legacy portal web services: Service builds the call, ServiceManager (created by GameManager)
	/// starts it, ServiceCaller fetches it through WWW from the web folder and parses it.
	/// </summary>
	public class PortalServicesTests
	{
		/// <summary>The URL of the call just started (the manager's newest caller).</summary>
		static string LastUrl()
		{
			// Reads the manager's private m_services list by reflection and takes its last entry,
			// so this must run right after the call is started, before another call is added; with
			// an empty list the index is -1 and the cast throws.
			var callers = (IList)typeof(ServiceManager).GetField("m_services", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Singleton<ServiceManager>.Instance);
			return ((IServiceCaller)callers[callers.Count - 1]).CurrentURL;
		}

		/// <summary>
		/// The expected checksum is this SHA1.Hash call, with true as its second argument, over the
		/// service name followed by the field values in the same order as the URL.
		/// </summary>
		static string Checksum(string keys) { return SHA1.Hash(keys, true); }

		[Fact]
		public void ForgotPasswordSendsTheMailAddressAndShowsTheAnswer()
		{
			using (var run = ServicesRun.Boot())
			{
				var form = Scenes.Blank<ForgotPasswordForm>("ForgotPasswordPopup");
				var email = new GameObject("Email", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
				var confirm = new GameObject("Confirm", typeof(RectTransform), typeof(Image), typeof(Button));
				var ok = new GameObject("Ok");
				var error = new GameObject("Error", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
				Scenes.Set(form, "form", new ForgotPasswordForm.ForgotPassForm { emailField = email, confirmButton = confirm.GetComponent<Button>(), OkGameObject = ok });
				Scenes.Set(form, "m_errorText", error);
				form.gameObject.SetActive(true);
				string language = Singleton<TranslationManager>.Instance.CurrentLanguage.GetCode();

				// The spaces around the address are deliberate: the expected URL has them trimmed
				// off.
				email.text = "  jeanne@example.org ";
				Ui.Click(confirm.transform);
				// Checked straight after the click, before the run moves on, so the URL must
				// already be built when the click returns.
				Assert.Equal("https://www.talriria.com/iphone/core/Service/ServiceCaller.php?service=AuthForgotPassword&email=jeanne@example.org&language=" + language
					+ "&checksum=" + Checksum("AuthForgotPassword" + "jeanne@example.org" + language), LastUrl());
				Assert.True(run.Until(() => ok.activeSelf, 5f));
				// After a success the confirm button stays disabled, which is why it is turned
				// back on before each later click.
				Assert.False(confirm.GetComponent<Button>().interactable);
				Assert.True(string.IsNullOrEmpty(error.text));

				// the portal refuses the address: its error is shown, and nothing else
				string answer = Path.Combine(run.DataFolder, "web/www.talriria.com/iphone/core/Service/ServiceCaller.php/AuthForgotPassword");
				Directory.CreateDirectory(Path.GetDirectoryName(answer));
				// The reply file is named after the service, under the ServiceCaller.php path. Its
				// .headers file gives the content type that decides how the body is parsed.
				File.WriteAllText(answer, "<result><state>KO</state><error>Unknown e-mail address</error></result>");
				File.WriteAllText(answer + ".headers", "Content-Type: application/xml");
				EngineSettings.WebRoot = Path.Combine(run.DataFolder, "web");
				confirm.GetComponent<Button>().interactable = true;
				Ui.Click(confirm.transform);
				Assert.True(run.Until(() => error.text == "Unknown e-mail address", 5f));
				Assert.False(ok.activeSelf);

				// no answer at all (the page is missing): a message, not an exception
				File.Delete(answer);
				Ui.Click(confirm.transform);
				Assert.True(run.Until(() => !string.IsNullOrEmpty(error.text), 5f));
				Assert.NotEqual("Unknown e-mail address", error.text);
				Assert.False(ok.activeSelf);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void RepliesAreDecodedByTheirHeadersAndEachCallAnswersOnce()
		{
			using (var run = ServicesRun.Boot())
			{
				int vsrCalls = 0, rankingCalls = 0, nameCalls = 0, newsCalls = 0;
				ServiceJSONResponseVSR vsr = null;
				ServiceJSONRankingList ranking = null;
				ServiceResponseBase name = null;
				ServiceResponseNewsList news = new ServiceResponseNewsList();
				Service.CallVSR(r => { vsrCalls++; vsr = r; }, 1, 2);               // gzip, JSON
				Service.CallRankings(r => { rankingCalls++; ranking = r; }, 12, "3"); // JSON
				Service.CallCheckUsername(r => { nameCalls++; name = r; }, "Jeanne"); // text, rebuilt as XML
				Service.CallNewsList(r => { newsCalls++; news = r; }, 1154, "FR", "7f3e2a91c4"); // encryption1: keys hidden
				// Two seconds are enough for all four replies. Each callback counts its calls, so
				// the check below fails on a missing answer and also on a repeated one.
				run.Run(2f);

				Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { vsrCalls, rankingCalls, nameCalls, newsCalls });
				Assert.True(Service.CheckResponse(vsr));
				Assert.Equal("Ondine", vsr.users[0].nickname);
				Assert.Equal("+2", vsr.users[0].evolution);
				Assert.Equal("FR", vsr.countries[0].iso);
				Assert.True(Service.CheckResponse(ranking));
				Assert.Equal(3, ranking.leg.id);
				Assert.Equal("Marin", ranking.r[1].Name);
				Assert.Equal(13f, ranking.r[1].Remaining);
				Assert.Equal("KO", name.State);
				Assert.Equal("Name already taken", name.Error);
				Assert.False(Service.CheckResponse(name));
				// news starts out non-null, so this shows that the callback ran and was handed
				// null.
				Assert.Null(news);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void XmlRepliesWithTheirOwnStateElementParse()
		{
			using (var run = ServicesRun.Boot())
			{
				var log = new System.Collections.Generic.List<string>();
				// Every log line is collected until the chain logs its room list. The handler is
				// then removed so the later calls are not captured.
				Application.LogCallback onLog = (condition, trace, type) => log.Add(condition);
				Application.logMessageReceived += onLog;
				// the portal sign-in chain of the service test scene: portal, game server, friends, infos, rooms
				var smoke = new GameObject("ServiceTest");
				// The object is inactive while the component is added and its fields are set, so
				// the values are in place before the component starts up on activation.
				smoke.SetActive(false);
				var serviceTest = smoke.AddComponent<ServiceTest>();
				Scenes.Set(serviceTest, "email", "jeanne@example.org");
				Scenes.Set(serviceTest, "password", "secret");
				smoke.SetActive(true);
				// RoomList is the last link of the chain, so its line means every earlier step has
				// logged too.
				Assert.True(run.Until(() => log.Exists(l => l.StartsWith("RoomList:")), 5f));
				Application.logMessageReceived -= onLog;
				Assert.Contains(log, l => l.StartsWith("_onLoginSuccess:") && l.Contains("key : 7f3e2a91c4") && l.Contains("user id : 1154"));
				Assert.Contains("raceKey: race-5d21", log);
				Assert.Contains(log, l => l.StartsWith("Friends") && l.Contains("NB friends: 2") && l.Contains("Nickname: Ondine"));
				Assert.Contains(log, l => l.StartsWith("Infos") && l.Contains("Nickname: Skipper1154") && l.Contains("Country: FR"));
				Assert.Contains(log, l => l.StartsWith("RoomList:") && l.Contains("Name: Bay sprint") && l.Contains("RaceId: 12"));

				ServiceResponseGetUserInfo info = null;
				ServiceResponseGetConfig config = null;
				ServiceResponGetChallengeAccess access = null;
				Service.CallGetUserInfo(r => info = r, 1154, 40, "FR", "7f3e2a91c4");
				Service.CallGetConfig(r => config = r);
				// The access call takes a full endpoint, built here from the current game URL plus
				// the ServiceCaller.php path.
				Service.CallGetChallengeAccess(r => access = r, ServiceManager.GetCurrentGamelUrl() + "/core/Service/ServiceCaller.php", 1154, "FR", "race-5d21", "266");
				Assert.True(run.Until(() => info != null && config != null && access != null, 5f));
				Assert.True(Service.CheckResponse(info));
				Assert.Equal("2020-05-02 12:00:00", info.Infos.Info.Dt);
				Assert.Equal("Jeanne", info.Infos.Skipper.Name);
				Assert.Equal(41, info.Infos.VSR.CurrentPosition);
				Assert.True(Service.CheckResponse(config));
				Assert.Equal("2.4.1", config.Version);
				Assert.Equal(12, config.MaxNumWaypoints);
				Assert.True(Service.CheckResponse(access));
				Assert.Equal(2, access.access.RaceCount);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void TheTopRankingIsAskedOnceInItsCacheWindow()
		{
			using (var run = ServicesRun.Boot())
			{
				var answers = new System.Collections.Generic.List<ServiceResponseGetChallengeTopRanking>();
				Service.CallGetChallengeTopRanking(answers.Add, 266);
				// Both calls go out before any reply arrives, and both callbacks receive the same
				// response object.
				Service.CallGetChallengeTopRanking(answers.Add, 266); // while the first is on its way
				Assert.True(run.Until(() => answers.Count == 2, 5f));
				Assert.Same(answers[0], answers[1]);
				Assert.Equal("Ondine", answers[0].Ranking.Players[0].Name);

				// This third call is answered from the cache inside the call itself: the count is
				// 3 without the run advancing.
				Service.CallGetChallengeTopRanking(answers.Add, 266); // answered at once from the cache
				Assert.Equal(3, answers.Count);
				Assert.Same(answers[0], answers[2]);

				long diff = TimeUtils.ClientServerTimeDiffMS;
				// Adding 121000 ms to the client-server difference moves the server time past the
				// cache window. The next call is not answered at once and it returns a new object.
				// The finally block restores the difference so later tests are not affected.
				TimeUtils.ClientServerTimeDiffMS = diff + 121000; // two minutes later: asked again
				try
				{
					Service.CallGetChallengeTopRanking(answers.Add, 266);
					Assert.Equal(3, answers.Count);
					Assert.True(run.Until(() => answers.Count == 4, 5f));
					Assert.NotSame(answers[0], answers[3]);
				}
				finally { TimeUtils.ClientServerTimeDiffMS = diff; }
				// One more second passes with no fifth answer, so each call answers only once.
				run.Run(1f);
				Assert.Equal(4, answers.Count);
			}
		}

		[Fact]
		public void CachedPostsOfDifferentContentAreAskedEachOnItsOwn()
		{
			using (var run = ServicesRun.Boot())
			{
				var answers = new System.Collections.Generic.List<ServiceResponseBase>();
				// Both posts use the same service and cache time but different bodies. Each one
				// gets its own request and its own response.
				Singleton<ServiceManager>.Instance.CallPostCached<ServiceResponseBase>("MessageRead", answers.Add, 60, "<read><id>77</id></read>");
				Singleton<ServiceManager>.Instance.CallPostCached<ServiceResponseBase>("MessageRead", answers.Add, 60, "<read><id>78</id></read>");
				Assert.True(run.Until(() => answers.Count == 2, 5f));
				Assert.NotSame(answers[0], answers[1]);
				Assert.True(Service.CheckResponse(answers[1]));
			}
		}

		[Fact]
		public void CallsGoOutUnderTheirOwnServiceNamesAndFields()
		{
			using (var run = ServicesRun.Boot())
			{
				ServiceResponseBase friend = null, seen = null;
				Service.CallFriendsAction(r => friend = r, 1154, 2001, true, "7f3e2a91c4");
				// A true action argument goes out as action=0, and each service uses its own field
				// names and order.
				Assert.StartsWith("https://www.sailrace.example/iphone/core/Service/ServiceCaller.php?service=FriendsAction&id_user=1154&id_friend=2001&action=0&", LastUrl());
				Service.CallNewMessagesSeen(r => seen = r, 1154, 77, "7f3e2a91c4");
				Assert.StartsWith("https://www.sailrace.example/iphone/core/Service/ServiceCaller.php?service=MessageRead&id_user=1154&lastId=77&", LastUrl());
				// Of the numeric arguments 12, 5, 3 and 0, only 12 and 3 appear in the URL (as
				// id_article and id_option). Only those two, with the user id and key, go into the
				// checksum.
				Service.CallCreditsUse(r => { }, 1154, "7f3e2a91c4", 12, 5, 3, 0);
				Assert.Equal("https://www.sailrace.example/iphone/core/Service/ServiceCaller.php?service=CreditsUse&id_user=1154&id_article=12&id_option=3&checksum="
					+ Checksum("CreditsUse" + "1154" + "12" + "3" + "7f3e2a91c4"), LastUrl());
				// The login call is checksummed under the service name AuthLoginIphone, followed
				// by the address, password, country and last argument in that order.
				Service.CallAuthLoginPass(r => { }, ServiceManager.GetCurrentGamelUrl(), "jeanne@example.org", "secret", "FR", "p4k");
				Assert.EndsWith("&checksum=" + Checksum("AuthLoginIphone" + "jeanne@example.org" + "secret" + "FR" + "p4k"), LastUrl());
				Assert.True(run.Until(() => friend != null && seen != null, 5f));
				Assert.True(Service.CheckResponse(friend));
				Assert.True(Service.CheckResponse(seen));
			}
		}
	}
}
