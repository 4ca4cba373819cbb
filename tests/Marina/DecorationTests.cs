/*
 * Checks the marina decoration flow for boat 40 on an account that starts with five stickers. It
 * covers the catalogue and owned lists, buying and selecting the red colour, then loading the logo
 * rows and buying logo2. Row, Pick and Apply find a panel row by decoration id, click its off
 * button and confirm the purchase popup, waiting on the run so animations and server calls settle.
 * Results are checked both in the managers and in the server's copy of scriptData.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Marina.MarinaRun;
using Tests.Support;

namespace Tests.Marina
{
	public class DecorationTests
	{
		static MarinaBoatDecorationPanelRowButton Row(MarinaBoatDecorationPanel panel, string id)
		{
			// Inactive children are searched too, and rows without a decoration are skipped. First
			// throws when no row carries the id.
			return panel.GetComponentsInChildren<MarinaBoatDecorationPanelRowButton>(true).First(b => b.CurrentDecoration != null && b.CurrentDecoration._id == id);
		}

		static void Pick(MarinaBoatDecorationPanel panel, string id)
		{
			// The off button is fetched through an object-typed lookup and then cast, so a field
			// of another type fails here with an invalid cast.
			Ui.Click((Button)Ui.Get<object>(Row(panel, id).Toggle, "m_buttonOff"));
		}

		/// <summary>Applies the decoration picked: a new one is bought on the confirmation popup first.</summary>
		static void Apply(Tests.Support.GameRun run, MarinaBoatDecorationPanel panel)
		{
			Ui.Click(Ui.Get<MarinaCustomApplyButton>(panel, "m_buttonApply"));
			run.Run(0.5f);
			// The popup is read after the half-second wait, and the test fails if applying shows
			// no purchase popup.
			var popup = Ui.Get<MarinaPopupPurchaseDecorationConfirmation>(panel, "m_popupConfirmation");
			Assert.True(popup.Visible);
			Ui.Click(Ui.Get<SpriteSwapButton>(popup, "m_buttonOk"));
			run.Run(1.5f);
		}

		static bool Shown(MarinaBoatDecorationPanelRowButton row) { return Ui.Get<GameObject>(row, "m_iconPlainContainer").activeSelf; }

		[Fact]
		public void TheCatalogueAndOwnedListsAreShownAColourAndALogoAreBoughtAndSelectedAndLogosDownload()
		{
			// MarinaScene.Register runs after the lobby scene's own builder, once that scene
			// loads.
			using (var run = ToLobby(s => s["balance"] = Balance(0, 0, 0, 5), MarinaScene.Register))
			{
				var decorations = BoatsDecorationsManager.Instance;
				Assert.Equal(new[] { "white", "red" }, decorations.AllColorsDecorations.Select(d => d._id));
				Assert.Equal(new[] { "logo1", "logo2" }, decorations.AllLogosDecorations.Select(d => d._id));
				Assert.True(decorations.IsDecorationOwned(40, "white"));
				Assert.False(decorations.IsDecorationOwned(40, "red"));
				Assert.Equal("logo1", decorations.GetSelectedLogoDecoration(40)._id);
				Assert.Equal("https://static.example/inshore/images/boat_logos/logo1.png", decorations.GetSelectedLogoDecoration(40).LogoURL);

				// The marina is entered through the OnClick of a newly made lobby button. The wait
				// of up to 20 seconds needs the scene, the manager and its current decoration all
				// present.
				new GameObject("MarinaButton").AddComponent<LobbyMarinaButton>().OnClick();
				Assert.True(run.Until(() => GameManager.Instance.SceneController.IsInMarinaScene && MarinaManager.Instance != null && MarinaManager.Instance.CurrentBoatDecoration != null, 20f));
				MarinaScene.Screens.GoToCustomer(MarinaCustomPanels.Colors);
				run.Run(2f);

				// red: previewed on the boat, bought for its stickers, then selected
				Pick(MarinaScene.Colors, "red");
				Assert.Equal("2.0", ((TMPro.TextMeshProUGUI)Ui.Get<object>(Ui.Get<object>(MarinaScene.Colors, "m_buttonApply"), "m_labelPriceValue")).text);
				// Red costs 2 stickers, so 5 - 2 leaves 3, both locally and in the server balance.
				Apply(run, MarinaScene.Colors);
				Assert.Equal("red", decorations.GetSelectedColorDecoration(40)._id);
				Assert.True(decorations.IsDecorationOwned(40, "red"));
				Assert.Equal(3, CurrenciesManager.Instance.NumStickers);
				var boat = ServerData.GetGSDataList("boats")[0];
				Assert.Equal("red", boat.GetString("selectedColor"));
				Assert.Equal(3, ServerData.GetGSData("balance").GetInt("stickers"));

				// the logos come from the web folder; one that is not there still ends its row's loading
				MarinaScene.Screens.GoToCustomer(MarinaCustomPanels.Logos);
				run.Run(3f);
				var logo1 = Row(MarinaScene.Logos, "logo1");
				var logo2 = Row(MarinaScene.Logos, "logo2");
				Assert.True(logo1.IsLoaded && logo2.IsLoaded);
				Assert.Equal(8, Ui.Get<RawImage>(logo1, "m_imagePlain").texture.width);
				Assert.True(Shown(logo1));
				Assert.False(Shown(logo2));
				Assert.False(Ui.Get<GameObject>(logo2, "m_loadingContainer").activeSelf);

				// logo2 costs the remaining 3 stickers, which leaves 0 on the server.
				Pick(MarinaScene.Logos, "logo2");
				Apply(run, MarinaScene.Logos);
				Assert.Equal("logo2", decorations.GetSelectedLogoDecoration(40)._id);
				Assert.Equal(0, ServerData.GetGSData("balance").GetInt("stickers"));
				Assert.Equal("logo2", ServerData.GetGSDataList("boats")[0].GetString("selectedLogo"));
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
