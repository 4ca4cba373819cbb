/*
 * Each test signs in through Lobby.Start, changes a setting and quits, then starts a second run on
 * the same data folder to check that the setting was read back. Language is changed through a
 * LanguageToggle and checked on a translated label and in the server player's scriptData. Sound,
 * music, quality, reflections and debug rules go through the OptionsMenu toggles. Country, sex and
 * acceptance of the rules go through the settings screen after registering. The data folder and
 * user id are kept from the first run, because the second run is given only the folder.
 */
using GameSparks.Server;
using TMPro;
using Tests.Account;
using Tests.Support;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Settings
{
	public class SettingsTests
	{
		/// <summary>
		/// TranslatedText is added while the object is inactive, so translationId is set before it
		/// is enabled; the text is then read from the TextMeshProUGUI on the same object.
		/// </summary>
		static TextMeshProUGUI Label(string translationId)
		{
			var go = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
			go.SetActive(false);
			Scenes.Set(go.AddComponent<TranslatedText>(), "translationId", translationId);
			go.SetActive(true);
			return go.GetComponent<TextMeshProUGUI>();
		}

		[Fact]
		public void LanguageChangeReloadsTheTextsAndIsReadBackAtTheNextStart()
		{
			string data, userId;
			using (var run = Lobby.Start())
			{
				data = run.DataFolder;
				userId = Lobby.Player.UserId;
				var label = Label("logOut");
				Assert.Equal("Log out", label.text);
				var french = Scenes.Blank<LanguageToggle>("LanguageFrench");
				Scenes.Set(french, "language", SystemLanguage.French);
				french.gameObject.SetActive(true);
				// The current language is English, as the Log out label shows, so the French
				// toggle starts off.
				Assert.False(french.Toggle.isOn);

				Ui.Click(french.Toggle);
				var translations = Singleton<TranslationManager>.Instance;
				// Waits until French is current and loaded; the label updates itself without being
				// rebuilt.
				Assert.True(run.Until(() => translations.IsCurrentLanguageLoaded && translations.CurrentLanguage == SystemLanguage.French));
				Assert.Equal("Déconnexion", label.text);
				Assert.True(french.Toggle.isOn);
				// The language code reaches the server separately, so it is awaited rather than
				// asserted at once.
				Assert.True(run.Until(() => GameSparksServer.FindPlayer(userId).GetGSData("scriptData").GetString("languageCode") == "fr"));
				Assert.Empty(run.Exceptions);
				Application.Quit();
			}
			using (var again = GameRun.Start(data))
			{
				Assert.True(again.Until(() => Lobby.Loaded, 60f));
				// Two more seconds let the saved language load before it is checked.
				again.Run(2f);
				var translations = Singleton<TranslationManager>.Instance;
				Assert.Equal(SystemLanguage.French, translations.CurrentLanguage);
				Assert.True(translations.IsCurrentLanguageLoaded);
				Assert.Equal("Déconnexion", Label("logOut").text);
				Assert.Equal("fr", GameSparksServer.FindPlayer(userId).GetGSData("scriptData").GetString("languageCode"));
				Assert.Empty(again.Exceptions);
			}
		}

		[Fact]
		public void SoundMusicQualityAndOptionsAreSavedAndReadBackAtTheNextStart()
		{
			string data;
			using (var run = Lobby.Start())
			{
				data = run.DataFolder;
				var sounds = Singleton<SoundsManager>.Instance;
				var quality = Singleton<QualityManager>.Instance;
				Assert.True(sounds.MusicEnabled && sounds.SoundEnabled && quality.AutoAdjust);
				var options = Scenes.Blank<OptionsMenu>("OptionsMenu");
				options.gameObject.SetActive(true);
				// A tenth of a second lets the menu copy the settings into its toggles: music on,
				// and qualityOn off while AutoAdjust is on.
				run.Run(0.1f);
				Assert.True(Ui.Get<Toggle>(options, "musicOn").isOn);
				Assert.False(Ui.Get<Toggle>(options, "qualityOn").isOn);

				// Setting isOn directly fires the toggles' handlers: music and sound turn off, and
				// qualityOn ends auto-adjust and sets the level to High.
				Ui.Get<Toggle>(options, "musicOn").isOn = false;
				Ui.Get<Toggle>(options, "soundOn").isOn = false;
				Ui.Get<Toggle>(options, "qualityOn").isOn = true;
				Ui.Get<Toggle>(options, "m_reflectionsOn").isOn = true;
				Ui.Get<Toggle>(options, "debugRulesOn").isOn = true;
				Assert.False(sounds.MusicEnabled || sounds.SoundEnabled || quality.AutoAdjust);
				Assert.Equal((int)QualityManager.QualityLevel.High, quality.Level);
				Application.Quit();
			}
			using (var again = GameRun.Start(data))
			{
				Assert.True(again.Until(() => Lobby.Loaded, 60f));
				Assert.False(Singleton<SoundsManager>.Instance.MusicEnabled);
				Assert.False(Singleton<SoundsManager>.Instance.SoundEnabled);
				Assert.False(Singleton<QualityManager>.Instance.AutoAdjust);
				Assert.Equal((int)QualityManager.QualityLevel.High, Singleton<QualityManager>.Instance.Level);
				// The debugRulesOn toggle is read back through the static DebugMode.
				Assert.True(OptionsMenu.DebugMode);
				var options = Scenes.Blank<OptionsMenu>("OptionsMenu");
				options.gameObject.SetActive(true);
				again.Run(0.1f);
				Assert.True(options.ReflectionEnabled);
				Assert.False(Ui.Get<Toggle>(options, "musicOn").isOn);
				// With music off, the menu shows musicOff on and musicOn off.
				Assert.True(Ui.Get<Toggle>(options, "musicOff").isOn);
				Assert.False(Ui.Get<Toggle>(options, "soundOn").isOn);
				Assert.True(Ui.Get<Toggle>(options, "qualityOn").isOn);
				Assert.Empty(again.Exceptions);
			}
		}

		[Fact]
		public void CountryIsSavedByTheServerAndReadBackAtTheNextStart()
		{
			string data, userId;
			using (var run = Lobby.Start())
			{
				data = run.DataFolder;
				userId = Lobby.Player.UserId;
				// Registers the guest with an email, then signs in again from PlayerPrefs until
				// the player counts as registered; the country starts as FR.
				Lobby.Register(run, "flag@example.org");
				Singleton<GameSparksManager>.Instance.AuthenticateUserFromPlayerPrefs();
				Assert.True(run.Until(() => Singleton<GameSparksManager>.Instance.IsPlayerRegistered));
				Assert.Equal("FR", Lobby.Player.DisplayedCountry);
				var settings = Lobby.Screen<SettingsScreen>("SettingsScreen");
				// Each sex button gets an Image and a SpriteSwapButton so that SetSexButtonColor
				// has something to recolor.
				Scenes.Set(settings, "menuScreen", Scenes.Blank<LobbyMenuScreen>("LobbyMenuScreen"));
				foreach (string sex in new[] { "sexButtonM", "sexButtonF" })
				{
					Button button = Ui.Get<Button>(settings, sex);
					button.image = button.gameObject.AddComponent<Image>();
					Scenes.Wire(button.gameObject.AddComponent<SpriteSwapButton>(), 1);
				}
				var confirm = Ui.Get<Button>(Lobby.Screen<SimpleTextPopupDialog>("SimpleTextPopupDialog"), "confirmButton");
				// The confirm button of the popup gets a text label child.
				new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(confirm.transform, false);
				settings.Show();
				var countries = Ui.Get<TMP_Dropdown>(settings, "countryDropdown");
				// The country dropdown becomes interactable once the screen has filled it.
				Assert.True(run.Until(() => countries.interactable));

				// the rules can't be accepted without a sex
				var rules = Ui.Get<Toggle>(settings, "CGU_Toggle");
				rules.isOn = true;
				// With no sex chosen, TryValidateCGU turns the rules toggle back off; once F is
				// chosen below, the same call leaves it on.
				settings.TryValidateCGU();
				Assert.False(rules.isOn);

				countries.value = countries.options.FindIndex(o => o.text == "Ireland");
				settings.SetSexButtonColor("F");
				rules.isOn = true;
				settings.TryValidateCGU();
				Assert.True(rules.isOn);
				// The blocker stays up while the save is pending, so its hiding marks the end; by
				// then country, sex and the registered flag are in scriptData.
				settings.OnSaveSettings(false);
				Assert.True(run.Until(() => !Ui.Get<GameObject>(settings, "m_blocker").activeSelf));
				Assert.Equal("IE", Singleton<PlayerManager>.Instance.Country);
				var kept = GameSparksServer.FindPlayer(userId).GetGSData("scriptData");
				Assert.Equal("IE", kept.GetString("country"));
				Assert.Equal("F", kept.GetString("sex"));
				Assert.Equal(1, kept.GetGSData("talririx").GetInt("registered"));
				Assert.Empty(run.Exceptions);
				Application.Quit();
			}
			using (var again = GameRun.Start(data))
			{
				Assert.True(again.Until(() => Lobby.Loaded, 60f));
				Assert.Equal("IE", Lobby.Player.DisplayedCountry);
				Assert.Equal("F", Lobby.Player.sex);
				Assert.True(Lobby.Player.HasAcceptedTALRIRIXRules);
				Assert.Empty(again.Exceptions);
			}
		}
	}
}
