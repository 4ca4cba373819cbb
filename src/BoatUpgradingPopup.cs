/*
 * Popup that shows the boat currently being upgraded, with a live countdown and a credit price to
 * finish it at once. _Init waits one frame, reads the upgrading boat from BoatsListManager and
 * shows the popup. Update then refreshes the countdown and price text every frame. BuyUpgrade
 * either ends a finished upgrade or pays to speed it up, sending the request through
 * GameSparksManager. OnBoatUpgrade applies the returned balance and the new levels locally, then
 * hides the popup. IsUpgrading locks the three buttons while a request is pending.
 */
using System;
using System.Collections;
using Services.GameSparks;
using TMPro;
using UI.PopupOverlay;
using UnityEngine;
using UnityEngine.UI;

public class BoatUpgradingPopup : PopupOverlayBase
{
	[SerializeField] LobbyPopupsOverlayManager manager;

	[SerializeField] TextMeshProUGUI remainingTime;
	[SerializeField] TextMeshProUGUI priceText;
	[SerializeField] Color m_colorPriceRegular;
	[SerializeField] Color m_colorPriceTooExpensive;

	[SerializeField] Button closeButton;
	[SerializeField] Button marinaButton;
	[SerializeField] Button finishNowButton;
	BoatSetupData boat;

	bool isUpgrading = false;
	/// <summary>
	/// The setter also disables close, marina and finish-now, so no second request or navigation
	/// can start before the response arrives.
	/// </summary>
	public bool IsUpgrading {
		get { return isUpgrading; }
		set {
			isUpgrading = value;
			closeButton.interactable = !isUpgrading;
			marinaButton.interactable = !isUpgrading;
			finishNowButton.interactable = !isUpgrading;
		}
	}

	public override void Show(Action hideCallback, object data)
	{
		base.Show(hideCallback, data);
	}

	protected override IEnumerator _Init(object data, Action hideCallback = null)
	{
		_Reset();
		m_hideCallback = hideCallback;
		State = PopupState.Loading;
		IsUpgrading = false;

		// Waits one frame before reading CurrentlyUpgradingBoat.
		yield return null;

		boat = BoatsListManager.Instance.CurrentlyUpgradingBoat;

		_OnDone();
	}

	void Update()
	{
		if (State == PopupState.Showing && boat != null)
		{
			CurrenciesManager currenciesManager = CurrenciesManager.Instance;

			if (boat.RemainingTimeS > 0)
			{
				remainingTime.text = TranslationManager.Instance.Get("marina_custom_duration_title") + " " + TimeUtils.FormatDuration(boat.RemainingTimeS, TranslationManager.Instance, 0, false, true, true);

				// The price is looked up from remaining minutes: 150 s becomes 2.5 minutes.
				int price = GameManager.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(boat.RemainingTimeS / 60.0);
				priceText.text = price.ToString();
				// The too-expensive colour is used only when a currencies manager exists and
				// reports too few credits. Otherwise the regular colour is used.
				priceText.color = (currenciesManager != null && !currenciesManager.HasEnoughCurrency(VirtualGoodType.credits, Mathf.CeilToInt(price))) ? m_colorPriceTooExpensive : m_colorPriceRegular;			
			}
			else
			{
				remainingTime.text = TranslationManager.Instance.Get("marina_custom_current_upgrade_ready_title");
				// Once the timer reaches zero the upgrade is ready, the price shows as 0 and the
				// colour is left as it was.
				priceText.text = "0";
			}
		}
	}

	public void BuyUpgrade()
	{
		if (boat != null)
		{
			BoatSetupData.Upgrade upgrade = boat.BoatUpgrade;
			// Acts only on a boat whose status is upgrading and whose upgrade has a real level
			// type. Any other state makes the button do nothing.
			if (upgrade != null && upgrade.LevelType != UpgradeLevelType.none && boat.Status == BoatSetupData.StatusType.upgrading)
			{
				IsUpgrading = true;
				if (upgrade.LevelType == UpgradeLevelType.none)
				{
					Debug.LogError("[Boat Upgrade] Could not find any proper upgrade level type (2)");
					IsUpgrading = false;
					CloseAndOpenErrorPopup();
				}
				else
				{
					long remainingTime = upgrade.RemainingTimeS;
					// A finished timer sends the end action and needs no credits. A running timer
					// needs the speed-up price.
					if (remainingTime <= 0)
					{
						// OnBoatUpgrade is passed for all three callback slots, so one handler
						// deals with every outcome.
						GameSparksManager.Instance.UpgradeBoat(OnBoatUpgrade, boat.BoatId, UpgradeAction.end, upgrade.LevelType, OnBoatUpgrade, OnBoatUpgrade);
					}
					else
					{
						CurrenciesManager currenciesManager = CurrenciesManager.Instance;
						int price = GameManager.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(boat.RemainingTimeS / 60.0);
						if (currenciesManager.NumCredits < price)
						{
							// Too few credits opens the shop instead of sending a request, and the
							// buttons are unlocked again.
							currenciesManager.OpenShop(VirtualGoodType.credits);
							IsUpgrading = false;
						}
						else
						{
							GameSparksManager.Instance.UpgradeBoat(OnBoatUpgrade, boat.BoatId, UpgradeAction.speedUp, upgrade.LevelType, OnBoatUpgrade, OnBoatUpgrade);
						}
					}
				}
			}
		}
	}
	void OnBoatUpgrade(Services.GameSparks.ResponseUpgradeBoat response)
	{
		// Buttons are unlocked first so they work again on both the error path and the success
		// path.
		IsUpgrading = false;
		if (response == null || !response.IsValid || response.HasError)
		{
			CloseAndOpenErrorPopup();
			return;
		}

		if (response.PlayerBalance != null)
		{
			CurrenciesManager currenciesManager = CurrenciesManager.Instance;
			if (currenciesManager != null)
			{
				// Applies the balance returned by the server so the credit display reflects the
				// spend.
				currenciesManager.SetCurrencies(response.PlayerBalance, true);
			}
		}
		// Levels are advanced locally from the response type. Example: downwind 3 with overall
		// level 7 becomes 4 and 8. Any other type leaves all four values unchanged.
		int level = boat.Level;
		int downLevel = boat.DownwindLevel;
		int upLevel = boat.UpwindLevel;
		int maniaLevel = boat.ManoeuvrabilityLevel;
		switch (response.UpgradeLevelType)
		{
			case UpgradeLevelType.downwindLevel:
				downLevel++;
				level++;
				break;
			case UpgradeLevelType.upwindLevel:
				upLevel++;
				level++;
				break;
			case UpgradeLevelType.manoeuvrabilityLevel:
				maniaLevel++;
				level++;
				break;
		}

		// The popup hides only after the new levels are pushed to BoatsListManager.
		BoatsListManager.Instance.ApplyLevels(boat.BoatId, level, downLevel, upLevel, maniaLevel, true);

		manager.Hide(this);
	}
	void CloseAndOpenErrorPopup()
	{
		// Shows the translated generic error dialog, then hides this popup.
		GenericPopupDialog.Instance.Show(
			TranslationManager.Instance.Get("error_generic_title"),
			TranslationManager.Instance.Get("error_generic"),
			null,
			true
		);

		manager.Hide(this);
	}

	void _OnDone()
	{
		// Marks the popup initialised and moves it from Loading to Showing, which lets Update
		// start refreshing.
		IsInit = true;

		m_container.SetActive(true);
		State = PopupState.Showing;
	}
}
