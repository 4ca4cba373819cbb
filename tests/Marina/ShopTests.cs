/*
 * Drives the credits shop popup and the server currency calls from the lobby, checking the local
 * balance and the server balance after each purchase. Shown keeps only the active displayers of
 * one kind, read from the popup field named m_productDisplayers plus that kind, and Buy clicks the
 * first button inside a displayer. A store purchase without a prepared receipt fails, as the first
 * Buy shows; PayNextPurchase with a receipt from Receipt lets the next one through to the server
 * check.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Tests.Marina.MarinaRun;
using Tests.Support;

namespace Tests.Marina
{
	public class ShopTests
	{
		static CreditsShopPopup Popup { get { return Ui.Get<CreditsShopPopup>(CurrenciesManager.Instance, "m_shopPopup"); } }

		static List<CreditsShopProductDisplayer> Shown(string kind)
		{
			return Ui.Get<List<CreditsShopProductDisplayer>>(Popup, "m_productDisplayers" + kind).Where(d => d.gameObject.activeSelf).ToList();
		}

		static void Buy(CreditsShopProductDisplayer displayer)
		{
			Ui.Click(displayer.GetComponentInChildren<SpriteSwapButton>());
		}

		/// <summary>A Google Play receipt as the store gives it: the purchase data and its signature.</summary>
		static string Receipt(string productId, string orderId)
		{
			// The purchase JSON is serialized first and embedded as a string field of the payload,
			// which is in turn a string inside the outer object, so each layer is parsed on its
			// own.
			string json = JsonConvert.SerializeObject(new { orderId, packageName = "com.example.sailing", productId, purchaseTime = 1L, purchaseState = 0, purchaseToken = "token-" + orderId });
			string payload = JsonConvert.SerializeObject(new { json, signature = "signature-" + orderId });
			return JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = orderId, Payload = payload });
		}

		[Fact]
		public void PacksAreShownAPackComesBackUnpaidThenAPaidOneIsVerifiedAndCreditedAndTokensAreBoughtWithCredits()
		{
			// Only 30 credits are seeded.
			using (var run = ToLobby(s => s["balance"] = Balance(30, 0, 0, 0)))
			{
				// the lobby sets the packs again on each return: the store already set up stays so
				bool? setUp = null;
				// SetInApps is given the packs it already holds; setUp is checked without running
				// time, so the callback must come back at once with true.
				CreditsShopManager.Instance.SetInApps(CreditsShopManager.Instance.Packs, ok => setUp = ok);
				Assert.True(setUp);
				CurrenciesManager.Instance.OpenShop(VirtualGoodType.credits);
				run.Run(0.5f);
				var credits = Shown("Credits");
				// Two credit packs and one token pack are shown, in this order; the small credit
				// pack adds 100 and the token pack costs 20.
				Assert.Equal(new[] { "credits_small", "credits_large" }, credits.Select(d => d.ShortCode));
				Assert.Equal("+100.0", Ui.Get<TMPro.TextMeshProUGUI>(credits[0], "m_labelAmount").text);
				var tokens = Shown("Tokens").Single();
				Assert.Equal("tokens_small", tokens.ShortCode);
				Assert.Equal("20.0", Ui.Get<TMPro.TextMeshProUGUI>(tokens, "m_labelPrice").text);

				// the store answers unpaid: the failure is reported and nothing is credited
				Buy(credits[0]);
				run.Run(1f);
				// The failure is only logged: credits stay at 30 and the blocker is hidden again.
				Assert.Contains(run.Errors, e => e.StartsWith("Purchase failure (PurchaseProcessResult.StoreFailure)"));
				Assert.Equal(30, CurrenciesManager.Instance.NumCredits);
				Assert.False(Ui.Get<GameObject>(Popup, "m_blocker").activeSelf);

				// paid: the receipt is checked by the server, which credits the pack; the stash of the receipt is cleared
				FakeStore.PayNextPurchase(Receipt("credits_small", "GPA.1"));
				Buy(credits[0]);
				run.Run(3f);
				Assert.Equal(130, CurrenciesManager.Instance.NumCredits);
				Assert.Equal(130, ServerData.GetGSData("balance").GetInt("credits"));
				Assert.Equal("", PlayerPrefs.GetString(Purchaser.KEY_PAYLOADS, "none"));

				// tokens for credits, confirmed on the confirmation popup
				Buy(tokens);
				run.Run(0.5f);
				var confirmation = Ui.Get<PopupPurchaseConfirmation>(Popup, "m_puchaseConfirmationPopup");
				Assert.True(confirmation.Visible);
				Ui.Click(Ui.Get<SpriteSwapButton>(confirmation, "m_buttonOk"));
				run.Run(2f);
				// The token pack costs 20 credits: 130 minus 20 is 110, and the 5 tokens are
				// stored on the server too.
				Assert.Equal(110, CurrenciesManager.Instance.NumCredits);
				Assert.Equal(5, CurrenciesManager.Instance.NumTokens);
				Assert.Equal(5, ServerData.GetGSData("balance").GetInt("tokens"));

				// a race ticket, as the race menu buys it
				ResponseBuyTicketAccess ticket = null;
				// The ticket for challenge 2 costs 5 credits: 110 becomes the 105 returned in
				// creditsSum and stored on the server.
				GameSparksManager.Instance.BuyTicketAccess(r => ticket = r, 2);
				Assert.True(run.Until(() => ticket != null, 5f));
				Assert.False(ticket.HasError);
				Assert.Equal(105, ticket.creditsSum);
				Assert.Equal(105, ServerData.GetGSData("balance").GetInt("credits"));
				// the challenge list downloaded anew shows it bought
				Singleton<PlayerManager>.Instance.DownloadData();
				Assert.True(run.Until(() => Singleton<PlayerManager>.Instance.IsLobbyLoaded, 10f));
				Assert.True(Singleton<PlayerManager>.Instance.Challenges.Single(c => c._id == 2).ticketBought);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void PurchasesTheBalanceCannotPayAreRefused()
		{
			// 3 credits cannot pay the 20-credit token pack, so the displayer is unavailable and
			// tapping it opens no confirmation.
			using (var run = ToLobby(s => s["balance"] = Balance(3, 0, 0, 0)))
			{
				CurrenciesManager.Instance.OpenShop(VirtualGoodType.tokens);
				run.Run(0.5f);
				var tokens = Shown("Tokens").Single();
				Assert.False(tokens.IsAvailable);
				Buy(tokens);
				run.Run(1f);
				Assert.False(Ui.Get<PopupPurchaseConfirmation>(Popup, "m_puchaseConfirmationPopup").Visible);

				ResponseBuyCurrency bought = null;
				// Both callbacks of each call set the same variable, so the wait ends whichever
				// one answers; both calls answer with ERR115.
				GameSparksManager.Instance.BuyCurrency(r => bought = r, "tokens_small", r => bought = r);
				ResponseBuyTicketAccess ticket = null;
				GameSparksManager.Instance.BuyTicketAccess(r => ticket = r, 2, r => ticket = r);
				Assert.True(run.Until(() => bought != null && ticket != null, 5f));
				Assert.Equal(GameSparksResponseError.TypeSub.ERR115, bought.RCError.Type);
				Assert.Equal(GameSparksResponseError.TypeSub.ERR115, ticket.RCError.Type);
				Assert.Equal(3, CurrenciesManager.Instance.NumCredits);
				// Balances are compared by their string forms, so every server balance field must
				// still match 3, 0, 0, 0.
				Assert.Equal(new CurrenciesBalance(3, 0, 0, 0).ToString(), new CurrenciesBalance(ServerData.GetGSData("balance")).ToString());
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
