/*
 * Confirmation popup for finishing a boat upgrade early. Show stores the boat and sets up the base
 * popup. While a boat is set, Update rewrites the remaining time and speed-up price every frame.
 * The price comes from server settings by remaining minutes and takes the too-expensive color when
 * credits are short. Once no time remains, the label shows the ready text and a price of 0.
 */
using TMPro;
using UnityEngine;

public class MarinaPopupEndUpgradeConfirmation : PopupPurchaseConfirmation
{
	[SerializeField] private TextMeshProUGUI m_labelHeaderBoatName;
	[SerializeField] private TextMeshProUGUI m_labelRemainingTime;
	[SerializeField] private Color m_colorPriceRegular;
	[SerializeField] private Color m_colorPriceTooExpensive;

    ////////////////////////////////////////////////////////////////////////////////
    protected override void _Reset()
	{
		base._Reset();
		m_labelHeaderBoatName.text = null;
	}

    ////////////////////////////////////////////////////////////////////////////////
    public void Show(System.Action  callback, BoatSetupData _boat)
	{
		_Reset();

        boat = _boat;
		if (boat != null)
		{
			_Setup(0, 0, VirtualGoodType.upgrade, VirtualGoodType.credits);
			m_callbackEmpty = callback;

			m_labelHeaderBoatName.text = boat.Name;
		}

		// A null boat still shows the popup, and Update then leaves the labels untouched.
		Visible = true;
	}

    ////////////////////////////////////////////////////////////////////////////////
    void Update()
    {
        if (boat != null)
        {
	        var currenciesManager = Singleton<CurrenciesManager>.Instance;

            if (boat.RemainingTimeS > 0)
            {
	            m_labelRemainingTime.text = Singleton<TranslationManager>.Instance.Get("marina_custom_duration_title", string.Empty) + " " + TimeUtils.FormatDuration(boat.RemainingTimeS, Singleton<TranslationManager>.Instance, 0, false, true, true);
                // Remaining seconds are converted to minutes for the lookup, e.g. 5400 s becomes
                // 90.0.
                int priceSpeedUp = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(boat.RemainingTimeS / 60d);
                m_labelPrice.text = priceSpeedUp.ToString();
                m_labelPrice.color = currenciesManager != null && !currenciesManager.HasEnoughCurrency(VirtualGoodType.credits, Mathf.CeilToInt((float)priceSpeedUp)) ? m_colorPriceTooExpensive : m_colorPriceRegular;
			}
            else
            {
                m_labelRemainingTime.text = Singleton<TranslationManager>.Instance.Get("marina_custom_current_upgrade_ready_title", string.Empty);
                m_labelPrice.text = "0";
			}
        }
    }

    #region Fields
    private BoatSetupData boat;
    #endregion
}
