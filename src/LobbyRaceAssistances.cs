/*
 * Lets the player choose race assists before starting a race, paying with tokens and sometimes
 * getting one assist free. Show binds the race displayer and the free flags, resets every purchase
 * and runs AnimLogic; when exactly one assist is free, a coroutine spins a highlight around the
 * five items before settling on the free one, and clicks are ignored meanwhile. ClickOnItem and
 * SelectAll debit or refund tokens locally and keep the total in tokenNeeded, which Reset gives
 * back. OnStart reports the chosen assists with a GameSparks log event and calls the validate
 * callback only when that request succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Purchasing;

public class LobbyRaceAssistances : MonoBehaviour
{
    #region Challenge

    [SerializeField, Header("Challenge Display")]
    private LobbyMenuRace m_raceEventDisplayer;

    [SerializeField]
    private LobbyMenuRace m_racePermanentDisplayer;

    [SerializeField]
    private GameObject m_challengesContainer;

    /// <summary>
    /// Returns null until Show has stored race info. It prefers the public event displayer, caching
    /// it, and falls back to the permanent displayer.
    /// </summary>
    public LobbyMenuRace RaceDisplayer
    {
        get
        {
            if (m_raceInfos == null)
            {
                return null;
            }

            if (LobbyMenuInfoManager.GetPublicEventDisplayer())
            {
                m_raceEventDisplayer = LobbyMenuInfoManager.GetPublicEventDisplayer();
            }

            return m_raceEventDisplayer ?
                m_raceEventDisplayer : (m_racePermanentDisplayer ?
                    m_racePermanentDisplayer : null);
        }
    }

    private LobbyMenuScreen.RaceInfo m_raceInfos;

    #endregion Challenge

    #region NoTokenPopup
    [SerializeField]
    private GameObject noTokenPopup;
    #endregion NoTokenPopup

    #region Buttons

    [SerializeField, Header("Buttons")]
    private Button closeButton;
    [SerializeField]
    private Button playButton;
    [SerializeField]
    private Image selectAllIcon;
    [SerializeField]
    private Color selectAllIconColorGreen;
    [SerializeField]
    private Color selectAllIconColorGrey;
    [SerializeField]
    private GameObject selectAllButton;
    [SerializeField]
    private GameObject ticketButton;
    [SerializeField]
    private TextMeshProUGUI buyAccessAvailableNum;
    [SerializeField]
    private Image buyAccessIconPass;

    #endregion

    #region Assist Objects
    [SerializeField, Header("Race assist item")]
    private RaceAssistItem timeToStart;
    [SerializeField]
    private RaceAssistItem layline;
    [SerializeField]
    private RaceAssistItem vmg;
    [SerializeField]
    private RaceAssistItem wind;
    [SerializeField]
    private RaceAssistItem improvedView;
    #endregion Assist Objects

    [SerializeField, Header("Other references")]
    private LobbyMenuInfoManager m_lobbyMenuInfoManager;

    [SerializeField]
    private LobbyMenuRanking m_racePersonalRankingScreen;

    [SerializeField]
    private Bubble m_explanationBubble;

    [SerializeField]
    private Bubble m_raceTicketBubble;

    /// <summary>
    /// Net number of tokens debited locally by the current selections; purchases add one and
    /// refunds take one away.
    /// </summary>
    private int tokenNeeded = 0;

    /// <summary>
    /// True when exactly one assist is free; then all five cost only three tokens and the
    /// select-all button is shown.
    /// </summary>
    private bool discountAvailable = false;

    private CurrenciesManager currenciesManager;

    private System.Action _myCallback;

    /// <summary>
    /// When set, Close calls it instead of the info manager.
    /// </summary>
    private System.Action m_overrideCloseCallback;

    /// <summary>
    /// True while FreeAssistAnim runs; ClickOnItem ignores clicks meanwhile.
    /// </summary>
    private bool animating = false;

    /// <summary>
    /// Returns every locally debited token to the balance and clears the count and the animation
    /// flag.
    /// </summary>
    public void Reset()
    {
        currenciesManager.AddCurrency(VirtualGoodType.tokens, this.tokenNeeded, false);

        this.tokenNeeded = 0;
        this.animating = false;
    }

    public void Close()
    {

        if (m_overrideCloseCallback != null)
        {
            m_overrideCloseCallback();
        }
        else if (m_lobbyMenuInfoManager != null)
        {
            m_lobbyMenuInfoManager.OnRaceSubscreenClosePressed(this.gameObject);
        }

    }

    public void Show(LobbyMenuScreen.RaceInfo raceInfos, System.Action callbackValidate, Services.GameSparks.ResponseGetRoomAccessConfirmation roomInfo)
    {
        m_raceInfos = raceInfos;
        // A virtual race with a permanent displayer uses that displayer; otherwise the event
        // displayer is refreshed and used. Either way the displayer is initialised and then
        // hidden.
        if (m_raceInfos.isVirtualRace && m_racePermanentDisplayer)
        {
            m_racePermanentDisplayer.Init(m_raceInfos);
            m_racePermanentDisplayer.gameObject.SetActive(false);
        }
        else
        {
            if (LobbyMenuInfoManager.GetPublicEventDisplayer())
            {
                m_raceEventDisplayer = LobbyMenuInfoManager.GetPublicEventDisplayer();
            }
            m_raceEventDisplayer.Init(m_raceInfos);
            m_raceEventDisplayer.gameObject.SetActive(false);
        }

        // The close button is handed to the event displayer as its info button whichever displayer
        // was initialised.
        m_raceEventDisplayer.InfoButton = this.closeButton;

        // Takes the free-assist flags from the access confirmation, with no close override, and
        // keeps the close button visible.
        this.Show(callbackValidate, roomInfo.freeHelps, null, false);
    }

    public void Show(System.Action callbackValidate, Dictionary<string, bool> freeHelps, System.Action overrideCloseCallback = null, bool shouldHideCloseButton = false)
    {
        // Activating the object runs OnEnable, so AnimLogic first runs with the old flags; the
        // call at the end of Show runs it again with the new ones.
        gameObject.SetActive(true);
        if (m_challengesContainer.activeSelf)
        {
            m_challengesContainer.SetActive(false);
        }

        if(this.closeButton != null)
        {
            this.closeButton.gameObject.SetActive(!shouldHideCloseButton);
        }

        // The count restarts at zero without refunding; tokens from an earlier session are
        // returned only through Reset.
        this.tokenNeeded = 0;

        this.currenciesManager = CurrenciesManager.Instance;
        this._myCallback = callbackValidate;
        this.m_overrideCloseCallback = overrideCloseCallback;
        this.ticketButton.SetActive(false);
        this.buyAccessAvailableNum.gameObject.SetActive(false);
        this.buyAccessIconPass.gameObject.SetActive(true);

        this.playButton.interactable = true;

        NavigationHelpManager.Instance.InitHelpers(NavHelpType.NONE);

        // Keys absent from freeHelps leave that item's IsFree as it was before.
        if(freeHelps != null && freeHelps.Count > 0)
        {
            if(freeHelps.ContainsKey("timeToLine"))
            {
                timeToStart.IsFree = freeHelps["timeToLine"];
            }

            if(freeHelps.ContainsKey("longLaylines"))
            {
                layline.IsFree = freeHelps["longLaylines"];
            }

            if(freeHelps.ContainsKey("autoBestVmg"))
            {
                vmg.IsFree = freeHelps["autoBestVmg"];
            }

            if(freeHelps.ContainsKey("windShadow"))
            {
                wind.IsFree = freeHelps["windShadow"];
            }

            if(freeHelps.ContainsKey("improved2dView"))
            {
                improvedView.IsFree = freeHelps["improved2dView"];
            }
        }

        timeToStart.IsBought = false;
        layline.IsBought = false;
        vmg.IsBought = false;
        wind.IsBought = false;
        improvedView.IsBought = false;

        // StopAllCoroutines inside AnimLogic ends any animation started when the object was
        // activated.
        this.AnimLogic();

    }

    private void OnEnable()
    {
        AnimLogic();
    }

    private void AnimLogic()
    {
        int freeNb = (timeToStart.IsFree ? 1 : 0)
            + (layline.IsFree ? 1 : 0)
            + (vmg.IsFree ? 1 : 0)
            + (wind.IsFree ? 1 : 0)
            + (improvedView.IsFree ? 1 : 0);

        // With zero or two or more free items there is no discount and no spin animation.
        discountAvailable = freeNb == 1;
        selectAllButton.SetActive(discountAvailable);

        selectAllIcon.color = new Color(0.9f, 0.9f, 0.9f);

        StopAllCoroutines();
        animating = false;

        // StartCoroutine needs an active, enabled behaviour; otherwise each item shows its free
        // state straight away.
        if (discountAvailable && isActiveAndEnabled)
        {
            StartCoroutine(FreeAssistAnim());
            animating = true;
        }
        else
        {
            timeToStart.DisplayFreeAnim();
            layline.DisplayFreeAnim();
            vmg.DisplayFreeAnim();
            wind.DisplayFreeAnim();
            improvedView.DisplayFreeAnim();
        }
    }


    IEnumerator FreeAssistAnim()
    {
        playButton.interactable = false;
        RaceAssistItem freeItem = null;
        // The order of this array sets the order the highlight visits during the spin.
        RaceAssistItem[] items = new RaceAssistItem[] { timeToStart, layline, vmg, wind, improvedView };

        int i;
        int freeI = 0;

        // Stops at the first free item, so freeI is its index. AnimLogic starts this coroutine
        // only when exactly one item is free.
        for (i = 0; i < 5 && freeItem == null; i++)
        {
            freeItem = items[i].IsFree ? items[i] : freeItem;
            freeI = i;
        }
        // The flag is cleared so that only the moving highlight shows as free during the spin.
        freeItem.IsFree = false;

        yield return null;


        float timer = 0.04f;
        // Starting one slot before the free item makes the first step land on it.
        i = (freeI + 4) % 5;

        int turn = 0;

        // Each visit to the free slot counts a turn; the loop ends on the third visit, after 11
        // steps, leaving the highlight on the free item.
        while (turn < 3)
        {
            int lastI = i;
            i = (i + 1) % 5;

            if (freeI == i)
            {
                turn++;
            }

            items[lastI].IsFree = false;
            items[i].IsFree = true;

            // Each wait is 1.25 times longer, from 0.05 s up to about 0.47 s on the eleventh step,
            // roughly 2.1 s in all.
            timer *= 1.25f;

            SoundsManager.Instance.PlaySound(SoundAction.Ping);
            yield return new WaitForSeconds(timer);
        }

        // The free item stays free, then its free animation is shown and input is enabled again.
        freeItem.IsFree = true;

        freeItem.DisplayFreeAnim();
        animating = false;
        playButton.interactable = true;
    }

    private int GetNbOptionActivated()
    {
        return (timeToStart.IsActivated ? 1 : 0)
                + (layline.IsActivated ? 1 : 0)
                + (vmg.IsActivated ? 1 : 0)
                + (wind.IsActivated ? 1 : 0)
                + (improvedView.IsActivated ? 1 : 0);

    }


    public void OnStart()
    {
        this.playButton.interactable = false;

        // Each assist is sent as 1 when activated and 0 otherwise.
        LogEventRequest request = new LogEventRequest().SetEventKey("Game_buyHelps")
            .SetEventAttribute("longLaylines", layline.IsActivated ? 1 : 0)
            .SetEventAttribute("timeToLine", timeToStart.IsActivated ? 1 : 0)
            .SetEventAttribute("windShadow", wind.IsActivated ? 1 : 0)
            .SetEventAttribute("autoBestVmg", vmg.IsActivated ? 1 : 0)
            .SetEventAttribute("improved2dView", improvedView.IsActivated ? 1 : 0);

        request.Send((response) =>
        {
            // On failure the play button is enabled again so the player can retry; the callback
            // runs only on success.
            if (response == null || response.HasErrors)
            {
                this.playButton.interactable = true;
            }
            else
            {
                this._myCallback();
            }
        });
    }

    public void ClickOnHelp()
    {
        if (!this.m_explanationBubble.IsShowing)
        {
            this.m_explanationBubble.Show(null, TranslationManager.Instance.Get("raceAssistHelp"), null);
        }
    }

    public void ClickOnTicketButton()
    {
        if (!this.m_raceTicketBubble.IsShowing)
        {
            this.m_raceTicketBubble.Show(null, TranslationManager.Instance.Get("access_ticket_bubble_info"), null);
        }
    }

    public void ClickOnItem(RaceAssistItem item)
    {
        if (animating)
        {
            return;
        }

        if (!item.IsFree)
        {
            if (!item.IsBought)
            {
                // Each purchase needs at least one token in the balance, even when the discount
                // means it is not charged.
                if (this.currenciesManager.NumTokens > 0)
                {
                    item.IsBought = true;

                    if (this.discountAvailable)
                    {
                        // With the discount, the purchase that brings the activated count to five
                        // is not charged. Example: free item plus three paid ones make 4; the
                        // fourth purchase makes 5 and costs nothing, so all five cost three
                        // tokens.
                        if (this.GetNbOptionActivated() < 5)
                        {
                            this.currenciesManager.AddCurrency(VirtualGoodType.tokens, -1, false);
                            this.tokenNeeded++;
                        }
                    }
                    else
                    {
                        this.currenciesManager.AddCurrency(VirtualGoodType.tokens, -1, false);
                        this.tokenNeeded++;
                    }
                }
                else if (this.discountAvailable && this.GetNbOptionActivated() == 4)
                {
                    // Without tokens, the discount still lets the last missing item be taken for
                    // free.
                    item.IsBought = true;
                }
                else
                {
                    this.noTokenPopup.SetActive(true);
                }
            }
            else if (item.IsBought)
            {
                item.IsBought = false;

                if (this.discountAvailable)
                {
                    // Mirror of the purchase rule: going from five down to four refunds nothing,
                    // since that purchase was not charged.
                    if (this.GetNbOptionActivated() != 4)
                    {
                        this.currenciesManager.AddCurrency(VirtualGoodType.tokens, 1, false);
                        this.tokenNeeded--;
                    }
                }
                else
                {
                    this.currenciesManager.AddCurrency(VirtualGoodType.tokens, 1, false);
                    this.tokenNeeded--;
                }
            }
        }

        // The select-all icon turns green only when all five options are activated.
        if (this.GetNbOptionActivated() == 5)
        {
            this.selectAllIcon.color = selectAllIconColorGreen;
        }
        else
        {
            this.selectAllIcon.color = selectAllIconColorGrey;
        }
    }

    public void ClickOnGetToken()
    {
        CurrenciesManager.Instance.OpenShop(VirtualGoodType.tokens);
    }

    public void SelectAll()
    {
        if (this.GetNbOptionActivated() < 5)
        {
            // Needs enough tokens for the missing items, at most three. Example: only the free
            // item active gives min(4, 3) = 3 tokens.
            if (this.currenciesManager.NumTokens >= Mathf.Min(5 - this.GetNbOptionActivated(), 3))
            {
                // Each missing item goes through ClickOnItem, so the charging rules above apply in
                // this fixed order.
                if (!timeToStart.IsFree && !timeToStart.IsBought)
                {
                    this.ClickOnItem(timeToStart);
                }

                if (!layline.IsFree && !layline.IsBought)
                {
                    this.ClickOnItem(layline);
                }

                if (!vmg.IsFree && !vmg.IsBought)
                {
                    this.ClickOnItem(vmg);
                }

                if (!wind.IsFree && !wind.IsBought)
                {
                    this.ClickOnItem(wind);
                }

                if (!improvedView.IsFree && !improvedView.IsBought)
                {
                    this.ClickOnItem(improvedView);
                }
            }
            else
            {
                this.noTokenPopup.SetActive(true);
            }
        }
        else
        {
            // With all five activated, every bought item is released. The first release goes from
            // five to four and refunds nothing under the discount.
            if (!timeToStart.IsFree && timeToStart.IsBought)
            {
                this.ClickOnItem(timeToStart);
            }

            if (!layline.IsFree && layline.IsBought)
            {
                this.ClickOnItem(layline);
            }

            if (!vmg.IsFree && vmg.IsBought)
            {
                this.ClickOnItem(vmg);
            }

            if (!wind.IsFree && wind.IsBought)
            {
                this.ClickOnItem(wind);
            }

            if (!improvedView.IsFree && improvedView.IsBought)
            {
                this.ClickOnItem(improvedView);
            }
        }
    }

    /// <summary>
    /// Only deactivates the panel. Tokens debited by the selections stay debited until Reset is
    /// called.
    /// </summary>
    public void Hide(bool shouldReset = false)
    {
        this.gameObject.SetActive(false);
    }

    public void HideFromPrivateScreen()
    {
        this.gameObject.SetActive(false);
        // Shows again the challenges container that Show hid.
        m_challengesContainer.SetActive(true);
    }

}
