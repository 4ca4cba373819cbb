/*
 * Registration confirmation popup that takes the first-authentication lootbox gift from
 * PlayerManager and, once the popup is hidden, opens the lootbox screen with it. _Init claims the
 * gift and installs _OnHidden as the base class hide callback, keeping the caller's callback to
 * run afterwards.
 */
using System;
using System.Collections;
using UI.PopupOverlay;
using UnityEngine;
using Extensions;


public class PopupRegisterConfirm : PopupOverlayBase
{
    private Action m_finalhideCallback;
    private CurrenciesBalance m_lootbox;

    [SerializeField]
    private int m_numMaxAmountForSingleCurrency = 50;

    /// <summary>
    /// Clearing firstAuthLootboxGift means only one showing can claim the gift; with no gift the
    /// popup hides itself at once. _Reset runs before the callbacks are set because it nulls
    /// m_hideCallback.
    /// </summary>
    protected override IEnumerator _Init(object data, Action hideCallback = null)
    {
        if (PlayerManager.Instance.firstAuthLootboxGift == null)
        {
            Hide();
            yield break;
        }
        m_lootbox = PlayerManager.Instance.firstAuthLootboxGift;
        PlayerManager.Instance.firstAuthLootboxGift = null;

        _Reset();

        m_finalhideCallback = hideCallback;
        m_hideCallback = _OnHidden;

        State = PopupState.Loading;

        yield return null;

        IsInit = true;

        m_container.SetActive(true);
        State = PopupState.Showing;
    }

    /// <summary>
    /// Picks the reward animation from how many currencies are positive. Example: 120 credits alone
    /// give numValid 1, the animation "bidon_credits" and an amount of Min(120, 50) = 50. 10
    /// credits and 5 gold give "win2" and -1, because no single currency applies. newBalance is the
    /// current balance plus the gift and is passed to the lootbox screen.
    /// </summary>
    private void _OnHidden()
    {
        if (m_lootbox != null)
        {
            CurrenciesBalance newBalance = new CurrenciesBalance(CurrenciesManager.Instance.PlayerBalance);
            newBalance.NumCredits += m_lootbox.NumCredits;
            newBalance.NumGold += m_lootbox.NumGold;
            newBalance.NumStickers += m_lootbox.NumStickers;
            newBalance.NumTokens += m_lootbox.NumTokens;
            bool isValidCredits = m_lootbox.NumCredits > 0;
            bool isValidGold = m_lootbox.NumGold > 0;
            bool isValidStickers = m_lootbox.NumStickers > 0;
            bool isValidTokens = m_lootbox.NumTokens > 0;
            int numValid = 0;
            int numValidOnly = 0;
            if (isValidCredits)
            {
                numValid++;
            }
            if (isValidGold)
            {
                numValid++;
            }
            if (isValidStickers)
            {
                numValid++;
            }
            if (isValidTokens)
            {
                numValid++;
            }
            if (numValid > 0)
            {
                string animName = string.Format("win{0}", numValid);

                if (isValidCredits)
                {
                    if (!isValidGold && !isValidStickers && !isValidTokens)
                    {
                        animName = "bidon_credits";
                        numValidOnly = m_lootbox.NumCredits;
                    }
                }
                else if (isValidGold)
                {
                    if (!isValidCredits && !isValidStickers && !isValidTokens)
                    {
                        animName = "bidon_gold";
                        numValidOnly = m_lootbox.NumGold;
                    }
                }
                else if (isValidStickers)
                {
                    if (!isValidCredits && !isValidGold && !isValidTokens)
                    {
                        animName = "bidon_stickers";
                        numValidOnly = m_lootbox.NumStickers;
                    }
                }
                else if (isValidTokens)
                {
                    if (!isValidCredits && !isValidGold && !isValidStickers)
                    {
                        animName = "bidon_tokens";
                        numValidOnly = m_lootbox.NumTokens;
                    }
                }

                LootBoxOpenScreen.Instance.Show(m_lootbox, newBalance, 0, animName, numValidOnly > 0 ? Mathf.Min(numValidOnly, m_numMaxAmountForSingleCurrency) : -1);
            }
        }

        // The caller's callback runs after the lootbox screen is requested. Both fields are then
        // cleared, so a repeated hide skips the gift block.
        if (m_finalhideCallback != null)
        {
            m_finalhideCallback();
        }
        m_finalhideCallback = null;
        m_lootbox = null;
    }
}
