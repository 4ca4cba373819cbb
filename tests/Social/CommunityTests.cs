/*
 * Builds the lobby popup overlay, holding only a splash screen popup, and a
 * CommunityMessagesManager, then checks the messages fetched from the server. Expired messages are
 * dropped, three stay unread until CommunityMessage.OnRead, and the splash shows once. A language
 * change fetches the messages again, but the splash stays hidden. The second test opens the news
 * popup through ButtonShowNews, checks its rows, then calls the news details service and loads the
 * returned image into an Image.
 */
using System.Linq;
using TMPro;
using UI.PopupOverlay;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class CommunityTests
	{
		[Fact]
		public void CommunityMessagesListTheCurrentOnesCountUnreadAndSplashTheAnnouncementOncePerSession()
		{
			using (var run = Social.Lobby())
			{
				var overlay = Social.Make<LobbyPopupsOverlayManager>("LobbyPopupsOverlay", null, false);
				var splash = Social.Make<PopupOverlayBase>("Splashscreen", overlay.transform, false);
				Scenes.Set(splash, "m_type", PopupType.Splashscreen);
				splash.gameObject.SetActive(true);
				Scenes.Set(overlay, "m_popups", new[] { splash });
				Scenes.Set(overlay, "m_notificationsSetup", new LobbyPopupsOverlayManager.NotificationsSetup { MinNumRegattasBeforeShowingPopup = 3, PlayerPrefsKeyNumRegattas = "notifs_num_regattas", PlayerPrefsKeyPopupShown = "notifs_popup_shown" });
				overlay.gameObject.SetActive(true);
				var community = Social.Make<CommunityMessagesManager>("CommunityMessagesManager");
				int retrieved = 0;
				// Counts fetches: the first happens on its own after creation, the second after
				// the language change.
				community.OnMessageRetreived.AddListener(() => retrieved++);

				Social.Wait(run, () => retrieved == 1);
				// the one whose end date has passed is left out
				Assert.Equal(new[] { "Welcome aboard", "Season 1", "Friends" }, community.Messages.Select(m => m.Title));
				// The second message targets a challenge, whose id is 2.
				Assert.Equal(CommunityMessageTarget.CHALLENGE, community.Messages[1].target);
				Assert.Equal(2, community.Messages[1].TargetChallenge);
				Assert.Equal(3, community.NumUnreadMessages);
				Social.Wait(run, () => splash.State == PopupState.Showing);

				// OnRead is static and clears the unread count of the manager.
				CommunityMessage.OnRead();
				Assert.Equal(0, community.NumUnreadMessages);
				Assert.False(community.HasUnreadMessages);

				// fetched again in the new language; the splash was already shown in this session
				splash.Hide();
				TranslationManager.Instance.ChangeLanguage(SystemLanguage.French);
				Social.Wait(run, () => retrieved == 2);
				// The extra second gives a second splash time to appear if it were going to.
				run.Run(1f);
				Assert.Equal(3, community.Messages.Count);
				Assert.Equal(PopupState.Hidden, splash.State);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void NewsListNewestFirstAndNewsDetailsGiveTheTextAndAnImageFromTheWeb()
		{
			using (var run = Social.Lobby())
			{
				var news = Social.Make<OverlayPopupNews>("PopupNews", null, false);
				news.gameObject.tag = "PopupNews";
				var row = Ui.Get<TextMeshProUGUI>(news, "m_rowPrefab");
				// The row prefab is inactive, so only rows cloned into m_listContent are counted.
				row.gameObject.SetActive(false);
				news.gameObject.SetActive(true);
				var button = new GameObject("NewsButton").AddComponent<ButtonShowNews>();

				button.OnClick();
				var content = Ui.Get<Transform>(news, "m_listContent");
				// Two rows, newest first; the first joins a bold title and its text with a
				// newline.
				Social.Wait(run, () => content.childCount == 2);
				var rows = content.GetComponentsInChildren<TextMeshProUGUI>().ToList();
				Assert.Equal("<b>New boat</b>\nThe 49er joins the fleet.", rows[0].text);
				Assert.Equal("Regatta tonight at 21:00", rows[1].text);
				// The color channels are divided by 256, so 255 gives just under 1.
				Assert.Equal(new Color(255 / 256f, 128 / 256f, 0f), rows[1].color);

				// the details of a news from the portal: paragraphs as text, and its picture
				ServiceResponseNewsDetails details = null;
				Service.CallNewsDetails(r => details = r, 1154, 7, "EN", "7f3e2a91c4");
				Social.Wait(run, () => details != null);
				Assert.Equal("The 49er joins the fleet", details.Title);
				// Paragraphs of the details come back as text separated by a blank line.
				Assert.Equal("Fast & light.\n\nSail it from today.", details.rawText);
				Assert.Equal(new System.DateTime(2024, 1, 2, 10, 30, 0), details.NewsDateTime);
				var picture = new GameObject("Picture").AddComponent<Image>();
				button.StartCoroutine(ImageUtils.LoadAndSetToImage(details.ImageUrl, picture));
				Social.Wait(run, () => picture.sprite != null);
				// The picture loaded from ImageUrl is 4 pixels wide.
				Assert.Equal(4, picture.sprite.texture.width);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
