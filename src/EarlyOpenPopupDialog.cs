/*
 * Popup for opening a loot box early in exchange for credits, priced by how much waiting time is
 * skipped. Show stores the box and fills the title, icon and reward counts from the server
 * settings' balance for the box type. It then picks the locked, unlocked or sailing-school layout,
 * or shows a generic error when no balance exists for that type. While an unlocked box is visible,
 * Update refreshes the countdown and price every frame, and once the unlock time passes it marks
 * the box ready and opens it for free. EarlyOpen recomputes the price and either opens the box or
 * sends the player to the credits shop.
 */
using System;
using Services.GameSparks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EarlyOpenPopupDialog : SimplePopupDialog<EarlyOpenPopupDialog>
{
    [SerializeField]
    protected TextMeshProUGUI headerTitle;
    [SerializeField]
    protected TextMeshProUGUI timerText;

    [SerializeField]
    protected TextMeshProUGUI creditsValue;
    [SerializeField]
    protected TextMeshProUGUI goldValue;
    [SerializeField]
    protected TextMeshProUGUI stickersValue;
    [SerializeField]
    protected TextMeshProUGUI tokensValue;

    [SerializeField]
    protected Button confirmButton;
    [SerializeField]
    protected TextMeshProUGUI confirmPrice;

    [SerializeField]
    protected Image lootBoxIcon;

    [SerializeField]
    GameObject lockedContainer;
    [SerializeField]
    GameObject unlockedContainer;
    [SerializeField]
    GameObject sailingSchoolReward;

    /// <summary>
    /// Box last passed to Show; EarlyOpen and Update read it, and Update changes its state to ready
    /// once the timer runs out.
    /// </summary>
    PlayerDetails.LootBox data;

    public void Show(PlayerDetails.LootBox _data)
    {
        if (!Visible)
        {

            data = _data;

            // Both the translation key and the sprite path are built from the box type.
            headerTitle.text = Singleton<TranslationManager>.Instance.Get("Lootbox_" + data.type);
            lootBoxIcon.sprite = Resources.Load<Sprite>("Textures/Bidon/Icon/"+data.type);

            CurrenciesBalance balance = null;

            if (Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.canMax.cansBalance.ContainsKey(data.type))
            {
                balance = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.canMax.cansBalance[data.type]; 
            }
                

            if (data.state == LootBoxState.locked)
            {
                lockedContainer.SetActive(true);
                unlockedContainer.SetActive(false);
                sailingSchoolReward.SetActive(false);

                // For a locked box the price is based on the whole lockedTime, read as hours; a
                // value of 2 gives GetPrice(120).
                TimeSpan ts = TimeSpan.FromHours(data.lockedTime);

                confirmPrice.text = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(ts.TotalMinutes).ToString();
                confirmButton.gameObject.SetActive(true);
            }
            else if (data.state == LootBoxState.unlocked )
            {
                lockedContainer.SetActive(false);
                unlockedContainer.SetActive(true);
                sailingSchoolReward.SetActive(false);

                // For an unlocked box the price uses the seconds left until unlockedTime; 1800
                // seconds left gives GetPrice(30).
                TimeSpan ts = TimeSpan.FromSeconds(data.unlockedTime - TimeUtils.UnixTimeStampNowInSecs);

                confirmPrice.text = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(ts.TotalMinutes).ToString();
                confirmButton.gameObject.SetActive(true);
            }
            else if (data.state == LootBoxState.sailing_school)
            {
                lockedContainer.SetActive(false);
                unlockedContainer.SetActive(false);
                sailingSchoolReward.SetActive(true);

                confirmButton.gameObject.SetActive(false);
            }

            if (balance != null)
            {
                creditsValue.text = balance.NumCredits.ToString();
                // Each reward row is hidden, through the label's parent object, when its count is
                // zero or less.
                creditsValue.transform.parent.gameObject.SetActive(balance.NumCredits > 0);
                goldValue.text = balance.NumGold.ToString();
                goldValue.transform.parent.gameObject.SetActive(balance.NumGold > 0);
                stickersValue.text = balance.NumStickers.ToString();
                stickersValue.transform.parent.gameObject.SetActive(balance.NumStickers > 0);
                tokensValue.text = balance.NumTokens.ToString();
                tokensValue.transform.parent.gameObject.SetActive(balance.NumTokens > 0);

                Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Popup);
                base.Show();
            }
            else
            {
                // Without a balance for this box type the rewards cannot be filled, so a generic
                // error popup is shown and this popup is hidden instead of opened.
                Singleton<GenericPopupDialog>.Instance.Show(Singleton<TranslationManager>.Instance.Get("error_generic_title"), Singleton<TranslationManager>.Instance.Get("error_generic"), null, true);
                Hide();
            }
            
        }
    }

    public void EarlyOpen()
    {
        // Hides first, then prices the stored box the same way Show did; a box in any other state
        // keeps a price of 0.
        Hide();

        int price = 0;

        if (data.state == LootBoxState.unlocked)
        {
            TimeSpan ts = TimeSpan.FromSeconds(data.unlockedTime - TimeUtils.UnixTimeStampNowInSecs);

            price = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(ts.TotalMinutes);
        }
        else if (data.state == LootBoxState.locked)
        {
            TimeSpan ts = TimeSpan.FromHours(data.lockedTime);
            price = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(ts.TotalMinutes);
        }

        if (price <= Singleton<CurrenciesManager>.Instance.NumCredits)
        {
            Singleton<LootBoxOpenScreen>.Instance.Show(data, price);
        }
        else
        {
            // add more credits
            Singleton<CurrenciesManager>.Instance.OpenShop(VirtualGoodType.credits);
        }
    }

    private void Update()
    {
        if (Visible && data!=null && data.state == LootBoxState.unlocked)
        {
            // Seconds left until unlockedTime, recomputed each frame so the timer text and the
            // price follow the clock.
            TimeSpan delay = TimeSpan.FromSeconds(data.unlockedTime - TimeUtils.UnixTimeStampNowInSecs);
            string timeString;
           
            // The format grows with the delay: 45 seconds shows 45s, 125 seconds shows 2m 05s, and
            // 3725 seconds shows 1h 02m 05s; TotalHours is cast, so 90000 seconds shows 25h 00m
            // 00s.
            if (delay.TotalMinutes < 1)
            {
                timeString = System.String.Format("{0}s", delay.Seconds);
            }
            else if (delay.TotalHours < 1)
            {
                timeString = System.String.Format("{0}m {1:D2}s", delay.Minutes, delay.Seconds);
            }
            else
            {
                timeString = System.String.Format("{0}h {1:D2}m {2:D2}s", (int)delay.TotalHours, delay.Minutes, delay.Seconds);
            }

            timerText.text = timeString;
            confirmPrice.text = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(delay.TotalMinutes).ToString();

            

            // Once the unlock time is reached, the popup closes, the box is marked ready and
            // handed to the open screen at price 0; hiding first makes Visible false, so this
            // branch does not run again on the next frame.
            if (data.unlockedTime <= TimeUtils.UnixTimeStampNowInSecs)
            {
                Hide();
                Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Ding);
                data.state = LootBoxState.ready;
                Singleton<LootBoxOpenScreen>.Instance.Show(data, 0);
            }
        }
    }
}
