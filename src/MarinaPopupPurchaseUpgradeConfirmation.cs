/*
 * Confirmation popup for starting or speeding up a boat upgrade paid in gold. Show resets the
 * labels and sets up the base popup with the price and callback. It then fills the boat name,
 * localized upgrade title and stat explanation, current and next level, duration, and the button
 * label to show. The price takes the too-expensive color when gold is short of the price rounded
 * up. The text helpers read TranslationManager and return empty text when it is missing or the
 * upgrade type is not handled.
 */
using UnityEngine;
using TMPro;

public class MarinaPopupPurchaseUpgradeConfirmation : PopupPurchaseConfirmation
{
	[SerializeField] private TextMeshProUGUI m_labelHeaderBoatName;
	[SerializeField] private TextMeshProUGUI m_labelContentTitle;
	[SerializeField] private TextMeshProUGUI m_labelContentExplanation;
	[SerializeField] private TextMeshProUGUI m_labelContentUpgradeLevelCurrent;
	[SerializeField] private TextMeshProUGUI m_labelContentUpgradeLevelNext;
	[SerializeField] private TextMeshProUGUI m_labelHours;
	[SerializeField] private GameObject m_buttonLabelContainerUpgradeSpeedUp;
	[SerializeField] private GameObject m_buttonLabelContainerUpgradeStart;
	[SerializeField] private Color m_colorPriceRegular;
	[SerializeField] private Color m_colorPriceTooExpensive;

    ////////////////////////////////////////////////////////////////////////////////
    protected override void _Reset()
	{
		base._Reset();
		m_labelContentTitle.text = null;
		m_labelHeaderBoatName.text = null;
	}

    ////////////////////////////////////////////////////////////////////////////////
    public void Show(System.Action callback, int currLevel, float price, VirtualGoodType currencyTypePrice, UpgradeLevelType upgradeType, BoatSetupData boat, UpgradeAction upgradeAction, float duration, int maxLevel = int.MaxValue)
	{
		_Reset();

		_Setup(0, price, VirtualGoodType.upgrade, VirtualGoodType.gold);
		m_callbackEmpty = callback;

		m_labelContentTitle.text = _GetLocalizedUpgradeTypeTitle(upgradeType);
		m_labelContentExplanation.text = _GetLocalizedUpgradeTypeInfo(upgradeType, boat, currLevel);

		m_labelHeaderBoatName.text = boat.Name;

		// The next level is capped, e.g. currLevel 5 with maxLevel 5 shows 5 then 5. The default
		// maximum leaves it uncapped.
		int nextLevel = Mathf.Min(currLevel + 1, maxLevel);
		_SetLevelText(m_labelContentUpgradeLevelCurrent, currLevel);
		_SetLevelText(m_labelContentUpgradeLevelNext, nextLevel);

		// One label container is shown for speedUp or start, and any other action hides both.
		m_buttonLabelContainerUpgradeSpeedUp.SetActive(upgradeAction == UpgradeAction.speedUp);
		m_buttonLabelContainerUpgradeStart.SetActive(upgradeAction == UpgradeAction.start);

		// The long cast drops any fraction of the duration.
		m_labelHours.text = TimeUtils.FormatDuration((long)duration, Singleton<TranslationManager>.Instance, 0, false, true, false);

		//Color
		var currenciesManager = Singleton<CurrenciesManager>.Instance;
		// Rounding up makes a fractional price such as 10.2 require 11 gold.
		if (currenciesManager != null && !currenciesManager.HasEnoughCurrency(VirtualGoodType.gold, Mathf.CeilToInt(price)))
			m_labelPrice.color = m_colorPriceTooExpensive;
		else
			m_labelPrice.color = m_colorPriceRegular;

		Visible = true;
	}

	////////////////////////////////////////////////////////////////////////////////
	private string _GetLocalizedUpgradeTypeInfo(UpgradeLevelType upgradeType, BoatSetupData boat, int currLevel)
	{
		var translationMgr = Singleton<TranslationManager>.Instance;
		if (translationMgr == null)
			return string.Empty;

		switch (upgradeType)
		{
			case UpgradeLevelType.downwindLevel: 
				// Steps are fractions shown as percentages, e.g. a step of 0.25 is passed as 25.
				return translationMgr.Get("boat_stats_delta_speed", (boat.boatAdvSpeedDownwindModStep * 100.0f).ToString());
			
			case UpgradeLevelType.upwindLevel:	
				return translationMgr.Get("boat_stats_delta_speed", (boat.boatAdvSpeedUpwindModStep * 100.0f).ToString());

			// Maneuvrability
			case UpgradeLevelType.manoeuvrabilityLevel:
				// The sail switch time is divided by 10000 for display, e.g. 25000 gives 2.5. A
				// zero or negative time omits that part, leaving a trailing newline.
				return translationMgr.Get("boat_stats_delta_rot", (boat.boatRotSpeedModStep * 100.0f).ToString()) + "\n" + (boat.sailSwitchTimeS > 0 ? translationMgr.Get("boat_stats_delta_sail", (boat.sailSwitchTimeS / 10000.0f).ToString()) : string.Empty);
		}

		return string.Empty;
	}

	////////////////////////////////////////////////////////////////////////////////
	private string _GetLocalizedUpgradeTypeTitle(UpgradeLevelType upgradeType)
	{
		var translationMgr = Singleton<TranslationManager>.Instance;
		if (translationMgr == null)
			return string.Empty;

		switch (upgradeType)
		{
			case UpgradeLevelType.downwindLevel:
				return translationMgr.Get("boat_stats_level_downwind");

			case UpgradeLevelType.upwindLevel:
				return translationMgr.Get("boat_stats_level_upwind");

			case UpgradeLevelType.manoeuvrabilityLevel:
				return translationMgr.Get("boat_stats_level_manoeuvrability");
		}

		return string.Empty;
	}

	////////////////////////////////////////////////////////////////////////////////
	private void _SetLevelText(TMPro.TextMeshProUGUI label, int level)
	{
		var translationMgr = Singleton<TranslationManager>.Instance;
		// Above zero, shows the short level label plus the number. Zero or below shows the
		// level-zero name, with "standard" as the fallback.
		label.text = level > 0 ? translationMgr.Get("boat_stats_level_overall_short") + string.Format(" {0}", StringUtils.FloatToString(level, 0, 1)) : translationMgr == null ? "standard" : translationMgr.Get("boat_stats_level_0_name", string.Empty, "standard");
	}
}
