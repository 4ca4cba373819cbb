using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Singleton and general manager for currencies and related graphics.
/// </summary>
public class CurrenciesManager : Singleton<CurrenciesManager> {
    // Properties
    public static System.Action<CurrenciesBalance> OnUpdate;
    /// <summary>
    /// Created in OnAwake when still null, so every accessor below may assume it is set once Awake
    /// has run.
    /// </summary>
    public CurrenciesBalance PlayerBalance { get; private set; }
    [Header("listeners")]
    public UnityEvent OnShopOpenedListener = new UnityEvent();
    public UnityEvent OnShopClosedListener = new UnityEvent();
    /// <summary>
    /// These accessors read the live balance, which jumps to the final value at once even while the
    /// labels are still tweening toward it.
    /// </summary>
    public int NumCredits { get { return PlayerBalance.NumCredits; } }
    public int NumGold { get { return PlayerBalance.NumGold; } }
    public int NumStickers { get { return PlayerBalance.NumStickers; } }
    public int NumTokens { get { return PlayerBalance.NumTokens; } }
    public RectTransform AnchorCreditsSide { get { return m_anchorCreditsSide; } }
    /// <summary>
    /// Shop state is whatever the container's active flag says, so OpenShop and CloseShop must both
    /// toggle it for the events to fire correctly.
    /// </summary>
    public bool IsShopOpen { get { return m_shopContainer.activeSelf; } }  
    // Containers
    [Header("Containers")]
    [SerializeField] private GameObject m_overallContainer;
    [SerializeField] private GameObject m_shopContainer;
    [SerializeField] private GameObject m_shopBackground;
    [SerializeField] private RectTransform m_topRightDisplayersContainerTransform;
    // Bubble
    [Header("Bubble")]
    [SerializeField] private RectTransform m_bubbleTransform;
    [SerializeField] private Bubble m_bubble;
    /// <summary>
    /// Applied while the bubble is parented to the clicked button, so it is measured in that
    /// button's local space; the default places the bubble 20 units below the button.
    /// </summary>
    [SerializeField] private Vector2 m_bubbleOffset = new Vector2(0f, -20f);
    // Buttons
    [Header("Buttons")]
    [SerializeField] private Button m_buttonCredits;
    [SerializeField] private Button m_buttonTokens;
    [SerializeField] private Button m_buttonStickers;
    [SerializeField] private SpriteSwapButton m_buttonShop;
    [SerializeField] private SpriteSwapButton m_navigationButtonLeft;
    [SerializeField] private SpriteSwapButton m_navigationButtonRight;
    // Misc references
    [Header("Misc References")] 
    [SerializeField] private CreditsShopPopup m_shopPopup;
    [SerializeField] private ScrollRect m_shopScrollRect;
    [SerializeField] private RectTransform m_anchorCreditsSide;
    // Labels
    [Header("Labels")]
    [SerializeField] private TextMeshProUGUI m_labelCredits;
    [SerializeField] private TextMeshProUGUI m_labelTokens;
    [SerializeField] private TextMeshProUGUI m_labelStickers;
    // Fast scrolling
    [Header("Fast scrolling")]
    [SerializeField] private float m_fastScrollSpeed = 20f;
    /// <summary>
    /// At most one of the two flags is set at a time; both are cleared when Hide cancels scrolling.
    /// </summary>
    private bool m_isFastScrollingLeft;
    private bool m_isFastScrollingRight;
    // Tweens
    private Tween m_tweenCredits;
    private Tween m_tweenGold;
    private Tween m_tweenStickers;
    private Tween m_tweenTokens;
    /// <summary>
    /// Looping increment sounds; each one is non-null only while its tween runs, and is started and
    /// stopped in _UpdateTweens.
    /// </summary>
    private SoundPlayer creditSound;
    private SoundPlayer goldSound;
    private SoundPlayer stickerSound;
    private SoundPlayer tokenSound;
    private bool m_areButtonsEnabled = true;

    public bool AreButtonsEnabled {
        get {
            return m_areButtonsEnabled;
        }

        set {
            m_areButtonsEnabled = value;
            // Removes the bubble's shop button while it is showing, since that button would open
            // the shop.
            if (!value) { // Disable
                if (m_bubble.IsShowing) {
                    m_bubble.RemoveComponents(Bubble.Component.BottomButton);
                }
                m_buttonShop.IsEnabled = false;
            } else { // Enable
                // Re-running the click handler for the bubble's currency shows the bubble again
                // with its shop callbacks, because _DoShowBubble only wires them when buttons are
                // enabled. Gold only re-enables the buttons and shows no bubble.
                if (m_bubble.IsShowing) {
                    switch ((VirtualGoodType)m_bubble.Data) {
                        case VirtualGoodType.credits: _OnBtnClickCredits(); break;
                        case VirtualGoodType.gold: _OnBtnClickGold(); break;
                        case VirtualGoodType.stickers: _OnBtnClickStickers(); break;
                        case VirtualGoodType.tokens: _OnBtnClickTokens(); break;
                        default: break;
                    }
                }
                m_buttonShop.IsEnabled = true;
            }
        }
    }

    //---------------------------------------------------------------
    /// <summary>
	/// See parent.
	/// </summary>
    protected override void OnAwake() {
        base.OnAwake();
        // The manager survives scene loads and stays subscribed to scene events from then on.
        DontDestroyOnLoad(this);

        // Create empty currencies container.
        if(PlayerBalance == null) {
            PlayerBalance = new CurrenciesBalance();
        }

        // Init
        _RefreshLabels();
        // Broadcasts the starting balance so listeners can read it before any change is made.
        _OnUpdate();
    }

    /// <summary>
	/// Initialization.
	/// </summary>
    private void Start() {
        // React to scene changes to show/hide the manager.
        GameManager.Instance.SceneController.OnLobbySceneLoaded += Show;
        // Every scene event adds a handler and none is removed; this is balanced only because the
        // object is never destroyed.
        GameManager.Instance.SceneController.OnMarinaSceneLoaded += Show;
        GameManager.Instance.SceneController.OnLoadingSceneLoaded += Hide;
        GameManager.Instance.SceneController.OnGameplaySceneLoaded += Hide;
        GameManager.Instance.SceneController.OnTutorialLoadingLoaded += Hide;

        // Show currencies overall container if we're starting on a scene with the currency manager enabled by default.
        if(GameManager.Instance.SceneController.IsInLobbyScene) {
            // No scene-load event fires for the scene already open at startup, so the lobby case
            // is handled by hand here.
            m_overallContainer.SetActive(true);
        }

        // Containers
        m_shopContainer.SetActive(false);
        m_shopBackground.SetActive(false);

        // Buttons
        m_buttonCredits.onClick.AddListener(_OnBtnClickCredits);
        m_buttonTokens.onClick.AddListener(_OnBtnClickTokens);
        m_buttonStickers.onClick.AddListener(_OnBtnClickStickers);

        // Shop popup
        m_shopPopup.SetAnimEnabled(false);
    }

    /// <summary>
	/// Called every frame.
	/// </summary>
    private void Update() {
        // Do nothing if not visible
        if(!m_overallContainer.activeSelf) return;

        // The tweens only advance while the container is visible. A hidden manager leaves its
        // tweens paused, and Hide and Show finish them at once.
        _UpdateTweens();
        _RefreshBubble();
        _UpdateFastScrolling(Time.deltaTime);
    }

    /// <summary>
	/// Shows currencies overall container with default values
	/// </summary>
    public void Show() { 
        Show(true);
    }

    /// <summary>
	/// Shows currencies overall container.
	/// </summary>
	/// <param name="areButtonEnabled">Should buttons be enabled?</param>
    public void Show(bool areButtonEnabled) {
        // Only on a real hidden-to-shown change are pending tweens finished and the labels reset
        // to the actual balance.
        if (!m_overallContainer.activeSelf) {
            m_overallContainer.SetActive(true);
            _OnCurrencyRefreshRequested();
            _RefreshLabels();
        }
        // Runs even when already visible, so Show can also switch the buttons on or off.
        AreButtonsEnabled = areButtonEnabled;
    }

    /// <summary>
    /// Hides currencies overall container.
    /// </summary>
    public void Hide() {
        m_overallContainer.SetActive(false);
		m_bubble.Hide();

        // Finishes any running tweens so the counters show their final values when the container
        // is next shown.
        _OnCurrencyRefreshRequested();
		_RefreshLabels();

		// Snaps the scroll position to the end it was heading toward and clears the flags, so
		// scrolling does not carry on the next time the panel is shown.
		_CancelFastScrolling();
    }

    /// <summary>
	/// Sets all currencies to specific values.
	/// </summary>
	/// <param name="newBalance">New balance.</param>
	/// <param name="shouldAnimate">Should we animate the balance?</param>
	/// <param name="animTimeS">The duration in seconds if shouldAnimate == true.</param>
	/// <param name="transitionType">Type of the animation transition if shouldAnimate == true.</param>
	/// <param name="delayTimeS">Delay time.</param>
    public void SetCurrencies(CurrenciesBalance newBalance, bool shouldAnimate = false, float animTimeS = 1f, Transitions.Type transitionType = Transitions.Type.easeOut, float delayTimeS = 0f) {
        // Any running tween is finished first, so a new change starts from the real balance and
        // never from a half-animated label.
        _OnCurrencyRefreshRequested();

        if (!shouldAnimate) {
            PlayerBalance.Set(newBalance);
            _RefreshLabels();
            _OnUpdate();
            // With no animation, any looping increment sound still playing from an earlier tween
            // is cut off here.
            if(goldSound != null) Singleton<SoundsManager>.Instance.StopSound(goldSound);
            if(creditSound != null) Singleton<SoundsManager>.Instance.StopSound(creditSound);
            if(stickerSound != null) Singleton<SoundsManager>.Instance.StopSound(stickerSound);
            if(tokenSound != null) Singleton<SoundsManager>.Instance.StopSound(tokenSound);
            return;
        }

        // The tweens must be built before Set, because they read the old values from
        // PlayerBalance. After Set, the start and end values would be the same.
        _SetTweens(PlayerBalance, newBalance, animTimeS, delayTimeS, transitionType);
        // The stored balance changes at once; only the labels animate.
        PlayerBalance.Set(newBalance);
        _OnUpdate();
    }

    /// <summary>
	/// Sets a specific type of currency to a specific value.
	/// </summary>
	/// <param name="currencyType">Currency type.</param>
	/// <param name="newAmount">New amount.</param>
	/// <param name="shouldAnimate">Should we animate the balance?.</param>
	/// <param name="animTimeS">The duration in seconds if shouldAnimate == true.</param>
	/// <param name="transitionType">Type of the animation transition if shouldAnimate == true.</param>
	/// <param name="delayTimeS">Delay time.</param>
    public void SetCurrency(VirtualGoodType currencyType, int newAmount, bool shouldAnimate = false, float animTimeS = 1f, Transitions.Type transitionType = Transitions.Type.easeOut, float delayTimeS = 0f) {
        _OnCurrencyRefreshRequested(currencyType);

        if (!shouldAnimate) {
            PlayerBalance.Set(currencyType, newAmount);
            _RefreshLabels();
            _OnUpdate();
            return;
        }

        // The single-currency tween reads the old amount from PlayerBalance, so it must run before
        // Set. Gold and any other type get no tween.
        _SetTween(currencyType, newAmount, false, null, animTimeS, delayTimeS, transitionType);
        PlayerBalance.Set(currencyType, newAmount);
        _OnUpdate();
    }

    /// <summary>
	/// Adds currencies to the ones currently stored.
	/// </summary>
	/// <param name="additionalBalance">Additional balance.</param>
	/// <param name="shouldAnimate">Should we animate the balance?.</param>
	/// <param name="animTimeS">The duration in seconds if shouldAnimate == true.</param>
	/// <param name="transitionType">Type of the animation transition if shouldAnimate == true.</param>
	/// <param name="delayTimeS">Delay time.</param>
    public void AddCurrencies(CurrenciesBalance additionalBalance, bool shouldAnimate = false, float animTimeS = 1f, Transitions.Type transitionType = Transitions.Type.easeOut, float delayTimeS = 0f) {
        _OnCurrencyRefreshRequested();

        if (!shouldAnimate) {
            PlayerBalance.Add(additionalBalance);
            _RefreshLabels();
            _OnUpdate();
            return;
        }

        // This appears to compute the summed balance without touching PlayerBalance, so the tweens
        // below can still read the old values.
        CurrenciesBalance finalBalance = PlayerBalance.Add(additionalBalance, true);
        _SetTweens(PlayerBalance, finalBalance, animTimeS, delayTimeS, transitionType);
        PlayerBalance.Set(finalBalance);
        _OnUpdate();
    }

    /// <summary>
	/// Adds a specific type of currency to the current amount.
	/// </summary>
	/// <param name="currencyType">Currency type.</param>
	/// <param name="additionalAmount">Additional amount.</param>
	/// <param name="shouldAnimate">Should we animate the balance?.</param>
	/// <param name="animTimeS">The duration in seconds if shouldAnimate == true.</param>
	/// <param name="transitionType">Type of the animation transition if shouldAnimate == true.</param>
	/// <param name="delayTimeS">Delay time.</param>
    public void AddCurrency(VirtualGoodType currencyType, int additionalAmount, bool shouldAnimate = false, float animTimeS = 1f, Transitions.Type transitionType = Transitions.Type.easeOut, float delayTimeS = 0f) {
        _OnCurrencyRefreshRequested(currencyType);

        if (!shouldAnimate) {
            PlayerBalance.Add(currencyType, additionalAmount);
            _RefreshLabels();
            _OnUpdate();
            return;
        }

        // With isAdd set, the tween adds the amount to the current value itself, so PlayerBalance
        // must still hold the old amount here. For example, 100 credits plus 50 tweens from 100 to
        // 150.
        _SetTween(currencyType, additionalAmount, true, null, animTimeS, delayTimeS, transitionType);
        PlayerBalance.Add(currencyType, additionalAmount);
        _OnUpdate();
    }

	/// <summary>
	/// Displays the currencies shop panel.
	/// </summary>
	/// <param name="button">Button.</param>
    public void OpenShop(SpriteSwapButton button) {
	    // The button argument is not used; this overload lets a button event open the shop.
	    OpenShop();
    }

    /// <summary>
    /// Displays the currencies shop panel.
    /// </summary>
    public void OpenShop() {
        // If the bubble is showing a currency, the shop scrolls to that currency. Otherwise none
        // is passed and the scroll position is left as it is.
        OpenShop(m_bubble.Data != null && m_bubble.Data is VirtualGoodType ? (VirtualGoodType)m_bubble.Data : VirtualGoodType.none);
    }
    
    /// <summary>
    /// Displays the shop focusing on a specific currency.
    /// </summary>
    /// <param name="currencyType">Type of the currency.</param>
    public void OpenShop(VirtualGoodType currencyType) {
        // Check whether we must register OnShopOpened event
        bool wasOpen = IsShopOpen;

        // Open shop
        m_shopContainer.SetActive(true);
        m_shopBackground.SetActive(true);
        // The bubble's shop buttons would be stale once the shop is open.
        if(m_bubble.IsShowing) m_bubble.Hide();

        // Hide lootbox openning screen (if active)
        LootBoxOpenScreen lootBoxWindow = Singleton<LootBoxOpenScreen>.Instance;
        if(lootBoxWindow != null && lootBoxWindow.Visible) {
            lootBoxWindow.Hide();
        }

        // Register OnShopOpened
        if (!wasOpen && OnShopOpenedListener != null) {
            OnShopOpenedListener.Invoke();
        }

        // Scroll to the currency we want to display if it's not None
        if(currencyType == VirtualGoodType.none) return;
        // The shop becomes active above before it is scrolled to the requested item.
        m_shopPopup.ScrollTo(currencyType);
    }

    /// <summary>
    /// Closes the currencies shop panel.
    /// </summary>
    public void CloseShop() {
        // Check whether we must register OnShopClosed event
        bool wasOpen = IsShopOpen;

        // Close shop
        m_shopContainer.SetActive(false);
        m_shopBackground.SetActive(false);

        // Register OnShopClosed
        if (wasOpen && OnShopClosedListener != null) {
            OnShopClosedListener.Invoke();
        }
    }

    /// <summary>
    /// Open or close the currencies shop panel.
    /// </summary>
    public void ToggleShop() {
        if (IsShopOpen) {
            // Close the lootbox screen if it's open.
            LootBoxOpenScreen lootBoxWindow = Singleton<LootBoxOpenScreen>.Instance;
            // When the loot box screen is over the open shop, the first toggle only dismisses that
            // screen, and a second toggle closes the shop.
            if (lootBoxWindow != null && lootBoxWindow.Visible) {
                lootBoxWindow.Hide();
            } else {
                CloseShop();
            }
        } else {
            // Close currency selected bubble if it's open.
            if (m_bubble.IsShowing) {
                // The shop opens only after the bubble's hide finishes, which keeps the two from
                // overlapping.
                m_bubble.Hide(false, OpenShop);
            } else {
                OpenShop();
            }
        }
    }

    /// <summary>
    /// Tells whether the balance has enough currency for a specific good.
    /// </summary>
    /// <returns><c>true</c>, if there is enough currency, <c>false</c> otherwise.</returns>
    /// <param name="type">Currency to check.</param>
    /// <param name="price">Price/amount to reach.</param>
    public bool HasEnoughCurrency(VirtualGoodType type, int price) {
        // Returns true for a price of zero or less, as long as the stored amount is not negative.
        return PlayerBalance.GetCurrency(type) >= price;
    }

    //////// Callbacks ///////////////////////////////////////////
    /// <summary>
    /// Button callback. Shows credits info bubble.
    /// </summary>
    private void _OnBtnClickCredits() {
        // Disabling the clicked button keeps a second click from restarting the same bubble.
        // _RefreshBubble turns it back on once the bubble is gone.
        m_buttonCredits.enabled = false;
        m_buttonStickers.enabled = true;
        m_buttonTokens.enabled = true;
        _OnBtnClick(m_buttonCredits.GetComponent<RectTransform>(), "currency_explanation_credits", VirtualGoodType.credits);
    }

    /// <summary>
    /// Button callback. Re-enables all currency buttons.
    /// </summary>
    private void _OnBtnClickGold() {
        m_buttonCredits.enabled = true;
        m_buttonStickers.enabled = true;
        m_buttonTokens.enabled = true;
    }

    /// <summary>
    /// Button callback. Shows stickers info bubble.
    /// </summary>
    private void _OnBtnClickStickers() {
        m_buttonCredits.enabled = true;
        m_buttonStickers.enabled = false;
        m_buttonTokens.enabled = true;
        _OnBtnClick(m_buttonStickers.GetComponent<RectTransform>(), "currency_explanation_stickers", VirtualGoodType.stickers);
    }

    /// <summary>
    /// Button callback. Shows tokens info bubble.
    /// </summary>
    private void _OnBtnClickTokens() {
        m_buttonCredits.enabled = true;
        m_buttonStickers.enabled = true;
        m_buttonTokens.enabled = false;
        _OnBtnClick(m_buttonTokens.GetComponent<RectTransform>(), "currency_explanation_tokens", VirtualGoodType.tokens);
    }

    /// <summary>
    /// Called when one of the buttons is clicked.
    /// </summary>
    /// <param name="buttonTransform">Transform of the button being clicked.</param>
    /// <param name="contentLocalizationTag">Localization tag for the text to be displayed in the bubble.</param>
    /// <param name="currencyType">Type of the virtual good.</param>
    private void _OnBtnClick(RectTransform buttonTransform, string contentLocalizationTag, VirtualGoodType currencyType) {
        if(m_bubble.IsShowing) {
            // Switches bubbles in sequence: the new one is positioned and shown only after the old
            // one's hide finishes.
            m_bubble.Hide(false, () => _DoShowBubble(buttonTransform, contentLocalizationTag, currencyType));
        } else {
            _DoShowBubble(buttonTransform, contentLocalizationTag, currencyType);
        }
    }

    /// <summary>
    /// Set and show the bubble.
    /// </summary>
    /// <param name="buttonTransform">Transform of the button being clicked.</param>
    /// <param name="contentLocalizationTag">Localization tag for the text to be displayed in the bubble.</param>
    /// <param name="currencyType">Type of the virtual good.</param>
    private void _DoShowBubble(RectTransform buttonTransform, string contentLocalizationTag, VirtualGoodType currencyType) {
        // Get translation manager.
        TranslationManager trm = Singleton<TranslationManager>.Instance;
        // Without the translation manager there is no text, so the bubble is hidden and not shown
        // empty.
        if(trm == null) {
            m_bubble.Hide();
            return;
        }

        // Reparent bubble
        m_bubbleTransform.SetParent(buttonTransform, false);
        m_bubbleTransform.anchoredPosition = m_bubbleOffset;
        m_bubbleTransform.SetParent(m_topRightDisplayersContainerTransform, true);
        // Drawn above the other displayers in the container.
        m_bubbleTransform.SetAsLastSibling();

        // Show
        if (!IsShopOpen && m_areButtonsEnabled) {
            // The bubble opens the shop only when the shop is closed and buttons are enabled. The
            // currency is stored as data so OpenShop and AreButtonsEnabled can read it back later.
            m_bubble.Show(null, trm.Get(contentLocalizationTag), OpenShop, OpenShop, currencyType);
        } else {
            m_bubble.Show(null, trm.Get(contentLocalizationTag), null, null, currencyType);
        }
    }

    /// <summary>
    /// Update button state depending on whether the bubble is displayed or not.
    /// </summary>
    private void _RefreshBubble() {
        // This runs every frame and undoes the button disabling from the click handlers once the
        // bubble is no longer showing.
        if(!m_bubble.IsShowing) {
            m_buttonCredits.enabled = true;
            m_buttonStickers.enabled = true;
            m_buttonTokens.enabled = true;
        }
    }

    //////////////////////////////////////////////////////////////


    /// <summary>
    /// Refreshes all currencies labels.
    /// </summary>
    private void _RefreshLabels() {
        // Finishing the tweens first stops a running tween from overwriting these labels on its
        // next update.
        _OnCurrencyRefreshRequested();
        m_labelCredits.text = StringUtils.FloatToString(PlayerBalance.NumCredits);
        m_labelStickers.text = StringUtils.FloatToString(PlayerBalance.NumStickers);
        m_labelTokens.text = StringUtils.FloatToString(PlayerBalance.NumTokens);
    }

    /// <summary>
    /// Refreshes label with new value.
    /// </summary>
    /// <param name="value">New value.</param>
    private void _RefreshLabelCredits(float value) {
        m_labelCredits.text = StringUtils.FloatToString(value);
    }

    /// <summary>
    /// Refreshes stickers label with new value.
    /// </summary>
    /// <param name="value">The new value.</param>
    private void _RefreshLabelStickers(float value) {
        m_labelStickers.text = StringUtils.FloatToString(value);
    }

    /// <summary>
    /// Refreshes currencies label with new value.
    /// </summary>
    /// <param name="value">New value.</param>
    private void _RefreshLabelTokens(float value) {
        m_labelTokens.text = StringUtils.FloatToString(value);
    }

    /// <summary>
    /// Called when currency labels are requested to refresh.
    /// </summary>
    /// <param name="currencyType">Currency type to refresh.</param>
    private void _OnCurrencyRefreshRequested(VirtualGoodType currencyType = VirtualGoodType.none) {
        // none and any other type that is not listed finish all four tweens.
        switch(currencyType) {
            case VirtualGoodType.credits:
                if(m_tweenCredits != null)
                    m_tweenCredits.AdvanceToFinish();
                m_tweenCredits = null;
                break;

            case VirtualGoodType.gold:
                if(m_tweenGold != null)
                    m_tweenGold.AdvanceToFinish();
                m_tweenGold = null;
                break;

            case VirtualGoodType.stickers:
                if(m_tweenStickers != null)
                    m_tweenStickers.AdvanceToFinish();
                m_tweenStickers = null;
                break;

            case VirtualGoodType.tokens:
                if(m_tweenTokens != null)
                    m_tweenTokens.AdvanceToFinish();
                m_tweenTokens = null;
                break;

            default: // All
                if(m_tweenCredits != null)
                    m_tweenCredits.AdvanceToFinish();
                if(m_tweenGold != null)
                    m_tweenGold.AdvanceToFinish();
                if(m_tweenStickers != null)
                    m_tweenStickers.AdvanceToFinish();
                if(m_tweenTokens != null)
                    m_tweenTokens.AdvanceToFinish();
                m_tweenCredits = null;
                m_tweenGold = null;
                m_tweenStickers = null;
                m_tweenTokens = null;
                if(creditSound != null) Singleton<SoundsManager>.Instance.StopSound(creditSound);
                if(goldSound != null) Singleton<SoundsManager>.Instance.StopSound(goldSound);
                if(stickerSound != null) Singleton<SoundsManager>.Instance.StopSound(stickerSound);
                if(tokenSound != null) Singleton<SoundsManager>.Instance.StopSound(tokenSound);
                creditSound = null;
                goldSound = null;
                stickerSound = null;
                tokenSound = null;
                break;
        }
    }

    /// <summary>
    /// Creates a tween from old values to new values.
    /// </summary>
    /// <param name="previousBalance">Previous balance.</param>
    /// <param name="newBalance">New balance.</param>
    /// <param name="animTimeS">Animation duration in seconds.</param>
    /// <param name="delayTimeS">Animation delay in seconds.</param>
    /// <param name="transitionType">Animation transition type.</param>
    private void _SetTweens(CurrenciesBalance previousBalance, CurrenciesBalance newBalance, float animTimeS = 1f, float delayTimeS = 0f, Transitions.Type transitionType = Transitions.Type.easeOut) {
        // No gold tween is made because gold has no label.
        m_tweenCredits = new Tween(this);
        m_tweenCredits.TweenFunctionFloat(_RefreshLabelCredits, previousBalance.NumCredits, newBalance.NumCredits, transitionType, animTimeS, delayTimeS);

        m_tweenStickers = new Tween(this);
        m_tweenStickers.TweenFunctionFloat(_RefreshLabelStickers, previousBalance.NumStickers, newBalance.NumStickers, transitionType, animTimeS, delayTimeS);

        m_tweenTokens = new Tween(this);
        m_tweenTokens.TweenFunctionFloat(_RefreshLabelTokens, previousBalance.NumTokens, newBalance.NumTokens, transitionType, animTimeS, delayTimeS);
    }   

    /// <summary>
    /// Sets a specific type of currency to a specific value.
    /// </summary>
    /// <param name="currencyType">Currency type.</param>
    /// <param name="amount">Amount to set or add.</param>
    /// <param name="isAdd">Should we increment by amount? (If not use amount as the new value).</param>
    /// <param name="previousAmountNullable">If != null, use this value as the previous amount.</param>
    /// <param name="animTimeS">The duration in seconds.</param>
    /// <param name="transitionType">Type of the animation transition.</param>
    /// <param name="delayTimeS">Animation delay in seconds.</param>
    private void _SetTween(VirtualGoodType currencyType, int amount, bool isAdd, int? previousAmountNullable = null, float animTimeS = 1f, float delayTimeS = 0f, Transitions.Type transitionType = Transitions.Type.easeOut) {
        switch(currencyType) {
            case VirtualGoodType.credits:
                m_tweenCredits = new Tween(this);
                // The amount is read from PlayerBalance, so callers must run this before updating
                // the balance.
                int previousAmount = previousAmountNullable ?? PlayerBalance.NumCredits;
                if (isAdd) {
                    amount += previousAmount;
                }
                m_tweenCredits.TweenFunctionFloat(_RefreshLabelCredits, previousAmount, amount, transitionType, animTimeS, delayTimeS);
                break;

            case VirtualGoodType.stickers:
                m_tweenStickers = new Tween(this);
                previousAmount = previousAmountNullable ?? PlayerBalance.NumStickers;
                if (isAdd) {
                    amount += previousAmount;
                }
                m_tweenStickers.TweenFunctionFloat(_RefreshLabelStickers, previousAmount, amount, transitionType, animTimeS, delayTimeS);
                break;

            case VirtualGoodType.tokens:
                m_tweenTokens = new Tween(this);
                previousAmount = previousAmountNullable ?? PlayerBalance.NumTokens;
                if (isAdd) {
                    amount += previousAmount;
                }
                m_tweenTokens.TweenFunctionFloat(_RefreshLabelTokens, previousAmount, amount, transitionType, animTimeS, delayTimeS);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Updates the tweens and refreshes shop and labels accordingly.
    /// </summary>
    private void _UpdateTweens() {
        if(m_tweenCredits != null) {
            // The loop starts once the tween has started, which respects any delay.
            if (m_tweenCredits.IsStarted && creditSound == null) {
                creditSound = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.CreditIncrement, null, true, 1f);
            }
            // A false from Update means the tween has finished; the sound stops on the same frame.
            if(!m_tweenCredits.Update()) {
				m_tweenCredits = null;
                Singleton<SoundsManager>.Instance.StopSound(creditSound); 
                creditSound = null;
            }
		}
        if (m_tweenGold != null) {
            if (m_tweenGold.IsStarted && goldSound == null) {
                goldSound = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.goldIncrement, null, true, 1f);
            }
            if (!m_tweenGold.Update()) {
                m_tweenGold = null;
                Singleton<SoundsManager>.Instance.StopSound(goldSound); 
                goldSound = null;
            }
        }
        if (m_tweenStickers != null) {
            if (m_tweenStickers.IsStarted && stickerSound == null) {
                stickerSound = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.CurrencyIncrement, null, true, 1f);
            }
            if (!m_tweenStickers.Update()) {
                m_tweenStickers = null;
                Singleton<SoundsManager>.Instance.StopSound(stickerSound); 
                stickerSound = null;
            }
        }
        if (m_tweenTokens != null) {
            if (m_tweenTokens.IsStarted && tokenSound == null) {
                tokenSound = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.CurrencyIncrement, null, true, 1f);
            }
            if (!m_tweenTokens.Update()) {
                m_tweenTokens = null;
                Singleton<SoundsManager>.Instance.StopSound(tokenSound); 
                tokenSound = null;
            }
        }
    }

    /// <summary>
    /// Notifies listeners of the current balance.
    /// </summary>
    private void _OnUpdate() {
        if (OnUpdate != null) {
            OnUpdate(this.PlayerBalance);
        }
    }

    //---------------------------------------------------------------
    // Fast scrolling
    //---------------------------------------------------------------
    /// <summary>
    /// Update fast scroll behaviour.
    /// </summary>
    /// <param name="deltaTimeS">Scene's delta time in seconds.</param>
    private void _UpdateFastScrolling(float deltaTimeS) {
        // Start scrolling?
        if (m_navigationButtonLeft.IsDown) {
            m_isFastScrollingRight = false;
            m_isFastScrollingLeft = !m_navigationButtonRight.IsDown;
        } else if (m_navigationButtonRight.IsDown) {
            m_isFastScrollingLeft = false;
            m_isFastScrollingRight = !m_navigationButtonLeft.IsDown;
        }

        // Do scroll
        if (m_isFastScrollingLeft) {
            // The step is in normalized units per second. With speed 20 at 60 fps, each frame
            // moves about 0.33, so the content crosses from end to end within a few frames.
            // Velocity is zeroed so inertia does not fight the step.
            m_shopScrollRect.horizontalNormalizedPosition = Mathf.Max(m_shopScrollRect.horizontalNormalizedPosition - deltaTimeS * m_fastScrollSpeed, 0);
            m_shopScrollRect.velocity = Vector2.zero;
        } else if (m_isFastScrollingRight) {
            m_shopScrollRect.horizontalNormalizedPosition = Mathf.Min(m_shopScrollRect.horizontalNormalizedPosition + deltaTimeS * m_fastScrollSpeed, 1);
            m_shopScrollRect.velocity = Vector2.zero;
        }

        // Can scroll
        bool canScrollToLeft = m_shopScrollRect.horizontalNormalizedPosition < 0.99f;
        bool canScrollToRight = m_shopScrollRect.horizontalNormalizedPosition > 0.01f;

        // Stop scrolling?
        if (m_isFastScrollingLeft && !canScrollToRight) {
            m_isFastScrollingLeft = false;
        }
        if (m_isFastScrollingRight && !canScrollToLeft) {
            m_isFastScrollingRight = false;
        }

        // Show/hide navigation buttons according to the position and button states
        if (m_navigationButtonRight.IsEnabled != canScrollToLeft) {
            m_navigationButtonRight.IsEnabled = canScrollToLeft;    
        }
        if (m_navigationButtonLeft.IsEnabled != canScrollToRight) {
            m_navigationButtonLeft.IsEnabled = canScrollToRight;
        }
    }


    /// <summary>
    /// Cancels the current fast scrolling if there's any.
    /// </summary>
    private void _CancelFastScrolling() {
        // Jumps to the end the scroll was heading toward, so it does not stop partway.
        if (m_isFastScrollingLeft) {
            m_shopScrollRect.horizontalNormalizedPosition = 0;
        } else if (m_isFastScrollingRight) {
            m_shopScrollRect.horizontalNormalizedPosition = 1;
        }
        m_isFastScrollingLeft = false;
        m_isFastScrollingRight = false;
    }
    //---------------------------------------------------------------
}
