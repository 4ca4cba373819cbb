/*
 * Tints a button's value labels in step with a scale bump, and runs the click-to-request flow for
 * one boat stat upgrade. LevelUpValueAnimation reads the start and target scale of its Bump once.
 * Each frame it blends the child TextMeshPro colors toward a target color by how far the bump has
 * scaled. MarinaButtonUpgrade refreshes the next-upgrade data from the marina customer manager and
 * decides between starting, speeding up or ending an upgrade. It may show a confirmation popup,
 * checks the currency, shows the blocker and sends the request. The response callback hides the
 * blocker, stores the new balance and applies either a level gain or a started upgrade; a level
 * gain also plays the fireworks, sounds and value animation.
 */
using Services.GameSparks;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Bump))]
public class LevelUpValueAnimation : MonoBehaviour
{  
    private Bump m_bump = null;
    private Vector3 m_initScale;
    private Vector3 m_targetScale;
    /// <summary>
    /// Per-axis distance from the initial to the target scale, used as the denominator when turning
    /// the current scale into a 0..1 color ratio.
    /// </summary>
    private Vector3 m_rangeScale;
    [SerializeField]
    private Color m_targetColor;
    /// <summary>
    /// Parallel to m_texts by index and captured once in _Init, so labels added or recolored later
    /// keep their first recorded color as the base.
    /// </summary>
    private Color[] m_initColors;
    private RectTransform m_rectTransform;
    private TMPro.TextMeshProUGUI[] m_texts;
    private bool m_isInit = false;
    /// <summary>
    /// Set by Play and cleared by _Reset, so Update restores the labels only once after the bump
    /// ends, not on every idle frame.
    /// </summary>
    private bool m_isPlaying = false;

    /// <summary>
    /// Looks the Bump up lazily so it can be used before Start has run.
    /// </summary>
    private Bump _Bump { get { if (m_bump == null) m_bump = GetComponent<Bump>(); return m_bump; } }

    private void OnDisable()
    {
        // Restores colors and scale when the object is disabled, so it never reappears
        // mid-animation.
        _Reset();
    }

    private void Start()
    {
        if (!m_isInit)
            _Init();
    }

    private void Update()
    {
        if (!_Bump.IsEnabled)
        {
            if (m_isPlaying)
                _Reset();
            return;
        }

        // Example: init scale 1, target 1.2, so the range is 0.2; at scale 1.1 the ratio is 0.1 /
        // 0.2 = 0.5 and the colors sit halfway. An axis with zero range gives 0, and Max takes the
        // largest axis. Color.Lerp clamps the ratio, so overshoot shows the target color and
        // shrinking below the start shows the initial color.
        Vector3 scaleValue = m_rectTransform.localScale - m_initScale;
        float ratio = Mathf.Max(
            m_rangeScale.x != 0 ? scaleValue.x / m_rangeScale.x : 0,
            m_rangeScale.y != 0 ? scaleValue.y / m_rangeScale.y : 0,
            m_rangeScale.z != 0 ? scaleValue.z / m_rangeScale.z : 0
        );
        _SetColorRatio(ratio);
    }

    public void Play()
    {
        // Play can be called before Start, so initialization is done here too.
        if (!m_isInit)
            _Init();
        m_isPlaying = true;
        _Bump.Play();
    }

    private void _Init()
    {
        m_rectTransform = GetComponent<RectTransform>();

        // Scales are copied from the Bump once; later changes to the Bump's scales are not seen.
        m_initScale = _Bump.InitScale;
        m_targetScale = _Bump.TargetScale;
        m_rangeScale = m_targetScale - m_initScale;

        m_texts = GetComponentsInChildren<TMPro.TextMeshProUGUI>();
        // With no child labels the color array is empty and the color updates do nothing.
        int length = m_texts != null ? m_texts.Length : 0;
        m_initColors = new Color[length];
        for (int i = 0; i < length; i++)
            m_initColors[i] = m_texts[i].color;

        m_isInit = true;
    }

    private void _SetColorRatio(float ratio)
    {
        int length = m_texts != null ? m_texts.Length : 0;
        for (int i = 0; i < length; i++)
            m_texts[i].color = Color.Lerp(m_initColors[i], m_targetColor, ratio);
    }

    private void _Reset()
    {
        m_isPlaying = false;
        // Before initialization nothing has been captured, so only the playing flag is cleared.
        if (!m_isInit)
            return;

        _SetColorRatio(0f);
        m_rectTransform.localScale = m_initScale;
    }
}

/// <summary>
/// Button for one stat upgrade of the current marina boat. It either starts an upgrade or, when set
/// to speed up, speeds up or ends the running one.
/// </summary>
public class MarinaButtonUpgrade : MonoBehaviour
{
	#region INTERNALS
	[SerializeField]
	private UpgradeLevelType							m_upgradeLevelType = UpgradeLevelType.none;

	[SerializeField]
	private UpgradeAction								m_upgradeActionType = UpgradeAction.none;

    [SerializeField]
    private MarinaPopupPurchaseUpgradeConfirmation      m_popupPurchaseConfirmation = null;

    [SerializeField]
    private MarinaPopupEndUpgradeConfirmation           m_popupEndConfirmation = null;

	[SerializeField]
	private Bubble										m_bubble = null;

	[SerializeField]
	private SpriteSwapButton							m_button = null;

	[SerializeField]
	private GameObject									m_blocker = null;

	[SerializeField]
	private AttractedObjectSpawner						m_levelUpSpawner = null;

	[SerializeField]
	private LevelUpValueAnimation						m_levelUpValueAnimation = null;

	[SerializeField]
	private ParticleSystem								fireWorks = null;
	[SerializeField]
	private ParticleSystem								ray = null;
	[SerializeField]
	private ParticleSystem								rayHalo = null;
	[SerializeField]
	private ParticleSystem								rayBase = null;

	/// <summary>
	/// Filled by Refresh; null when the customer manager is missing or it reports no next upgrade.
	/// </summary>
	private NextUpgradeData?							m_upgradeDataNullable = null;
	#endregion

	#region PROPERTIES
	#endregion

	#region METHODS
	#endregion

	#region CALLBACKS
	private void Start()
	{
		m_button.ClickListener = _OnBtnClick;
	}
	#endregion

	#region PUBLIC METHODS
	public bool Refresh()
	{
		// Cleared first, so a failed lookup never leaves stale upgrade data behind.
		m_upgradeDataNullable = null;
		MarinaCustomerManager marinaCustomerManager = Singleton<MarinaCustomerManager>.Instance;
		if (marinaCustomerManager == null)
		{
			Debug.LogError("Could not find marina's custom manager");
			return false;
		}

		m_upgradeDataNullable = marinaCustomerManager.NextUpgradeData;
        return m_upgradeDataNullable.HasValue;
	}

	/// <summary>
	/// Returns false and leaves the button unchanged when the boat setup or its max-level state
	/// cannot be read. Otherwise the button is enabled only when the stat is below max level.
	/// Example: called with (true, true) on a maxed stat, it calls SetEnability(false, false).
	/// </summary>
	public bool TryEnable(bool canEnable, bool canClickIfDisabled)
	{
		if (!canEnable)
		{
			m_button.SetEnability(canEnable, canClickIfDisabled);
			return true;
		}

		BoatSetupData boatSetup = _GetCurrentBoatSetup();
		if (boatSetup == null)
			return false;

		bool? isUpgradeMaxLevel = boatSetup.IsMaxLevel(m_upgradeLevelType);
		if (!isUpgradeMaxLevel.HasValue)
			return false;

		canEnable = !isUpgradeMaxLevel.Value;
		canClickIfDisabled = canEnable && canClickIfDisabled;
		m_button.SetEnability(canEnable, canClickIfDisabled);
		return true;
	}
	#endregion

	#region HELPER METHODS
	/// <summary>
	/// Each click re-reads the upgrade data and the boat setup before choosing a branch.
	/// </summary>
	private void _OnBtnClick(SpriteSwapButton button)
	{
		if (!Refresh())
			return;

		BoatSetupData boatSetup = _GetCurrentBoatSetup();
		if (boatSetup == null)
		{
			Debug.LogError("Could not find boat setup data");
			return;
		}

		// A start is only offered when this boat is not already upgrading; a start button on an
		// upgrading boat falls through to the last branch and confirms directly.
		if (m_upgradeActionType == UpgradeAction.start && !boatSetup.IsUpgrading && m_upgradeLevelType != UpgradeLevelType.none)
		{
			BoatsListManager boatsListManager = Singleton<BoatsListManager>.Instance;
			string currentUpgradingBoatDataName = boatsListManager != null ? boatsListManager.CurrentlyUpgradingBoatName : null;
			// Only one boat may upgrade at a time, so a name reported by the boats list blocks the
			// start; a second click on the shown bubble just hides it.
			if (!string.IsNullOrEmpty(currentUpgradingBoatDataName))
			{
				if (m_bubble != null)
				{
					if (m_bubble.IsShowing)
					{
						m_bubble.Hide();
						return;
					}
					else
					{
						TranslationManager translationManager = Singleton<TranslationManager>.Instance;
						string bubbleText = translationManager != null ? translationManager.Get("marina_custom_boat_already_upgrading", currentUpgradingBoatDataName, "Your {0} is already upgrading") : string.Format("Your {0} is already upgrading", currentUpgradingBoatDataName);
						m_bubble.transform.SetAsLastSibling(); // bring to top => to be visible from top of page
						m_bubble.Show(null, bubbleText);
					}
				}
				Debug.LogFormat("The {0} is already upgrading".ColorTo("eedd44"), currentUpgradingBoatDataName);
				return;
			}
			if (!m_upgradeDataNullable.HasValue)
			{
				Debug.LogError("No next upgrade found");
				return;
			}

			NextUpgradeData nextUpgradeData = m_upgradeDataNullable.Value;
			// The popup gets _OnUpgradeConfirm as its callback, along with the current level, the
			// gold price and the duration; without a popup the confirmation runs at once.
			if (m_popupPurchaseConfirmation != null)
				m_popupPurchaseConfirmation.Show(_OnUpgradeConfirm, boatSetup.GetLevel(m_upgradeLevelType), nextUpgradeData.NextPriceInGold, VirtualGoodType.gold, m_upgradeLevelType, boatSetup, m_upgradeActionType, nextUpgradeData.NextDurationInSeconds);
			else
				_OnUpgradeConfirm();
		}
		else if (m_upgradeActionType == UpgradeAction.speedUp) 
		{
			BoatSetupData.Upgrade boatUpgrade = boatSetup.BoatUpgrade;
			if (boatUpgrade == null)
			{
				Debug.LogError("No current upgrade found");
				return;
			}
			// The end-confirmation popup is only shown while time remains; a finished upgrade goes
			// straight to confirmation, which then ends it.
			if (boatUpgrade.RemainingTimeS > 0)
			{
				if (m_popupEndConfirmation != null)
					m_popupEndConfirmation.Show(_OnUpgradeConfirm, boatSetup);
				else
					_OnUpgradeConfirm();
			}
			else
				_OnUpgradeConfirm();
		}
		else
			_OnUpgradeConfirm();
	}

	/// <summary>
	/// Re-reads managers, upgrade data and boat state, because it may run later from a popup. Each
	/// missing dependency ends it without a request.
	/// </summary>
	private void _OnUpgradeConfirm()
	{
		CurrenciesManager currenciesManager = Singleton<CurrenciesManager>.Instance;
		if (currenciesManager == null)
			return;

		if (!Refresh())
			return;

		GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
		if (gameSparksManager == null)
			return;

		BoatSetupData boatSetup = _GetCurrentBoatSetup();
		if (boatSetup == null)
			return;

		BoatSetupData.Upgrade boatUpgrade = boatSetup.BoatUpgrade;
		// Starting needs no active upgrade and a ready status; speeding up or ending needs an
		// active upgrade and upgrading status. Any other mix is logged as a mismatch.
		if ((boatUpgrade == null || boatUpgrade.LevelType == UpgradeLevelType.none) && boatSetup.Status == BoatSetupData.StatusType.ready)
		{
			if (m_upgradeLevelType == UpgradeLevelType.none)
			{
				Debug.LogError("[Boat Upgrade] Could not find any proper upgrade level type (1)");
				return;
			}
			// Refresh returned true above, so the nullable has a value here.
			NextUpgradeData nextUpgradeData = m_upgradeDataNullable.Value;
			// Too little gold opens the gold shop instead of sending the request.
			if (currenciesManager.NumGold < nextUpgradeData.NextPriceInGold)
			{
				currenciesManager.OpenShop(VirtualGoodType.gold);
				return;
			}

			if (m_blocker != null)
				m_blocker.SetActive(true);
			// The same handler is passed for every callback slot, so success and failure responses
			// both reach _OnBoatUpgrade and hide the blocker.
			gameSparksManager.UpgradeBoat(_OnBoatUpgrade, boatSetup.BoatId, UpgradeAction.start, m_upgradeLevelType, 
				_OnBoatUpgrade,
				_OnBoatUpgrade
			);
		}
		else if (boatUpgrade != null && boatUpgrade.LevelType != UpgradeLevelType.none && boatSetup.Status == BoatSetupData.StatusType.upgrading) // boat is upgrading
		{
			if (boatUpgrade.LevelType == UpgradeLevelType.none)
			{
				Debug.LogError("[Boat Upgrade] Could not find any proper upgrade level type (2)");
				return;
			}

			// No time left means the upgrade is ended for free; otherwise it is sped up for a
			// credit price based on the remaining seconds.
			long remainingTimeS = boatUpgrade.RemainingTimeS;
			if (remainingTimeS <= 0)
			{
				if (m_blocker != null)
					m_blocker.SetActive(true);
				gameSparksManager.UpgradeBoat(_OnBoatUpgrade, boatSetup.BoatId, UpgradeAction.end, boatUpgrade.LevelType, 
					_OnBoatUpgrade, 
					_OnBoatUpgrade
				);
			}
			else
			{
				int speedUpPrice = _GetSpeedUpPrice(remainingTimeS);
				if (currenciesManager.NumCredits < speedUpPrice)
				{
					currenciesManager.OpenShop(VirtualGoodType.credits);
					return;
				}

				if (m_blocker != null)
					m_blocker.SetActive(true);
				gameSparksManager.UpgradeBoat(_OnBoatUpgrade, boatSetup.BoatId, UpgradeAction.speedUp, boatUpgrade.LevelType, 
					_OnBoatUpgrade, 
					_OnBoatUpgrade
				);
			}
		}
		else
			Debug.LogError("[Boat Upgrade] Mismatch between upgrade data and status");
	}

    private void _OnBoatUpgrade(ResponseUpgradeBoat response)
	{
		if (m_blocker != null)
			m_blocker.SetActive(false);
		// The blocker is hidden before any validity check, so it never stays up after a response
		// arrives.
		if (response == null || !response.IsValid || response.HasError)
			return;

		if (response.PlayerBalance != null)
		{
			CurrenciesManager currenciesManager = Singleton<CurrenciesManager>.Instance;
			if (currenciesManager != null)
				currenciesManager.SetCurrencies(response.PlayerBalance);
		}

		// A level type on the response means a stat level was gained; otherwise a non-null Upgrade
		// means an upgrade was started and is stored on the customer manager.
		if (response.UpgradeLevelType != UpgradeLevelType.none)
		{
			MarinaCustomerManager customerManager = Singleton<MarinaCustomerManager>.Instance;
			if (customerManager == null)
			{
				Debug.LogErrorFormat("[Boat Upgrade] could not apply level up on {0} because marina customer manager could not be found", response.UpgradeLevelType);
				return;
			}

			MarinaBoatListManager.Data? boatData = Singleton<MarinaManager>.Instance.GetCurrentBoatData();
			BoatSetupData boatSetup;
			if (!boatData.HasValue || (boatSetup = boatData.Value.BoatSetup) == null)
			{
				Debug.LogErrorFormat("[Boat Upgrade] could not apply level up on {0} because boat data could not be found", response.UpgradeLevelType);
				return;
			}

			// New levels start from the current ones. The matching stat and the overall level each
			// rise by one, so Level 5 with downwind 2 becomes 6 and 3 after a downwind response.
			// Any other level type passes the levels through unchanged.
			int newLevel = boatSetup.Level;
			int newDownwindLevel = boatSetup.DownwindLevel;
			int newUpwindLevel = boatSetup.UpwindLevel;
			int newManoeuvrabilityLevel = boatSetup.ManoeuvrabilityLevel;
			switch (response.UpgradeLevelType)
			{
				case UpgradeLevelType.downwindLevel:
					newDownwindLevel++;
					newLevel++;
					break;
				case UpgradeLevelType.upwindLevel:
					newUpwindLevel++;
					newLevel++;
					break;
				case UpgradeLevelType.manoeuvrabilityLevel:
					newManoeuvrabilityLevel++;
					newLevel++;
					break;
			}

			// The effects only play when the customer manager accepts the new levels.
			if (customerManager.ApplyLevels(newLevel, newDownwindLevel, newUpwindLevel, newManoeuvrabilityLevel, true))
			{
				_OnUpgradeApplied();
			}
			else
			{
				Debug.LogErrorFormat("[Boat Upgrade] could not apply level up on {0} properly (client side)", response.UpgradeLevelType);
				return;
			}
		}
		else if (response.Upgrade != null)
		{
			MarinaCustomerManager customerManager = Singleton<MarinaCustomerManager>.Instance;
			if (customerManager == null)
			{
				Debug.LogErrorFormat("[Boat Upgrade] could not set upgrade start on {0} because marina customer manager could not be found", response.Upgrade.LevelType);
				return;
			}

			if (!customerManager.SetUpgrade(response.Upgrade, true))
			{
				Debug.LogErrorFormat("[Boat Upgrade] could not set upgrade start on {0} properly (client side)", response.Upgrade.LevelType);
				return;
			}
		}
		else
		{
			Debug.LogErrorFormat("[Boat Upgrade] could not apply level up on {0} properly due to unknown server response error", response.UpgradeLevelType);
			return;
		}
    }

    /// <summary>
    /// Returns 0 when the game manager or server settings are missing. The default of -1 means the
    /// remaining time is read from the current boat's running upgrade, and there is no running
    /// upgrade, it also returns 0.
    /// </summary>
    private int _GetSpeedUpPrice(long remainingTimeS = -1)
    {
        GameManager gameManager = Singleton<GameManager>.Instance;
        if (gameManager == null)
            return 0;

        ResponseServerSettings serverConfigResponse = gameManager.ServerSettingsResponse;
        if (serverConfigResponse == null)
            return 0;

        if (remainingTimeS < 0)
        {
            BoatSetupData boatSetup = _GetCurrentBoatSetup();
            if (boatSetup == null)
                return 0;

            BoatSetupData.Upgrade boatUpgrade = boatSetup.BoatUpgrade;
            if (boatUpgrade == null || boatUpgrade.LevelType == UpgradeLevelType.none || boatSetup.Status != BoatSetupData.StatusType.upgrading)
                return 0;

            remainingTimeS = boatUpgrade.RemainingTimeS;
        }

        // Seconds are converted to fractional minutes before pricing, so 90 s becomes 1.5.
        return serverConfigResponse.serverSettings.speedUp.GetPrice(remainingTimeS / 60d);
    }

	private void _OnUpgradeApplied()
	{
        // The rays and fireworks only play when fireWorks is assigned; the rays also need the
        // marina bounds.
        if (fireWorks != null)
        {
            Singleton<SoundsManager>.Instance.PlaySound(SoundAction.FireWorksOnce);

            Bounds? bounds = Singleton<MarinaManager>.Instance.CurrentBounds;
            if (bounds != null)
            {
                // The bounds' x and z extents become the shape's x and y scale. Because each shape
                // module is a struct that writes through to its particle system, setting scale on
                // the copy takes effect.
                var pos = new Vector3(bounds.Value.extents.x, bounds.Value.extents.z, 1.0f);
                var shape = ray.shape;
                shape.scale = pos;
                shape = rayHalo.shape;
                shape.scale = pos;
                shape = rayBase.shape;
                shape.scale = pos;

                ray.Play();
                rayHalo.Play();
                rayBase.Play();
            }
            fireWorks.Play();
        }

		// The level-up sound and the value animation play whether or not the fireworks are
		// assigned.
		SoundsManager soundsManager = Singleton<SoundsManager>.Instance;
		if (soundsManager != null)
			soundsManager.PlaySound(SoundAction.LevelUp);
		if (m_levelUpValueAnimation != null)
			m_levelUpValueAnimation.Play();
	}

	/// <summary>
	/// Returns null when the marina manager or its current boat data is missing; callers treat null
	/// as no boat selected.
	/// </summary>
	private BoatSetupData _GetCurrentBoatSetup()
	{
        MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
		if (marinaManager == null)
			return null;

		MarinaBoatListManager.Data? currentBoatData = Singleton<MarinaManager>.Instance.GetCurrentBoatData();
		if (currentBoatData == null)
			return null;

		return currentBoatData.Value.BoatSetup;
	}
	#endregion
}
