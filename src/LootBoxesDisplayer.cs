/*
 * Holds the slot displayers and feeds each one the matching entry of the player's lootBoxes array.
 * The static RefreshLootBoxDisplay action lets any code, the slots included, redraw all slots.
 * This instance subscribes in Start and unsubscribes in OnDestroy. Update shows or hides the
 * container from the parent canvas alpha, and that visibility also gates the first draw in Start.
 * Drawing is skipped when the player's data holds fewer than four loot boxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common.Protocol;
using Services.GameSparks;

public class LootBoxesDisplayer : MonoBehaviour
{
    [SerializeField] private LootBoxDisplayer[] displayers;
    [SerializeField] private Bubble helpBubble;
    public CanvasGroup canvasParent;
    public GameObject container;

    public static Action<bool> RefreshLootBoxDisplay;

    public int GetNbOfUnlockedLootbox()
    {
        // Counts boxes currently unlocking, and returns 0 when the details are missing or fewer
        // than four boxes exist.
        if (Singleton<GameSparksManager>.Instance == null || Singleton<GameSparksManager>.Instance.playerDetails == null || Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes == null || Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes.Length < 4)
        {
            return 0;
        }
        int nb = 0;
        for(int i=0;i< Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes.Length; ++i)
        {
            if (Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes[i].state == LootBoxState.unlocked)
            {
                ++nb;
            }
        }
        return nb;
    }

    private IEnumerator Start()
    {
        // Subscribed before the wait, so refreshes raised in the meantime already reach
        // UpdateLootboxDisplay, which has its own guard.
        RefreshLootBoxDisplay += UpdateLootboxDisplay;

        // Waits until the container is visible, the lobby is loaded and player details exist
        // before the first draw.
        yield return new WaitUntil(() => container.activeSelf && Singleton<PlayerManager>.Instance.IsLobbyLoaded && Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.playerDetails != null);
        if (Singleton<GameSparksManager>.Instance == null || Singleton<GameSparksManager>.Instance.playerDetails == null || Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes == null || Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes.Length < 4)
        {
            yield break;
        }

        UpdateDisplayers();
    }

    public void ShowHelpBubble(int slotId)
    {
        // Acts as a toggle: a click on the slot already shown hides the bubble, and a click on
        // another slot hides it and reshows it over that slot through the hide callback.
        if(helpBubble.IsShowing)
        {
            if((int)helpBubble.Data != slotId)
            {
                helpBubble.Hide(false, () => _ShowHelpBubble(slotId));
            }
            else
            {
                helpBubble.Hide();
            }
        }
        else
        {
            _ShowHelpBubble(slotId);
        }
    }

    private void _ShowHelpBubble(int slotId)
    {
        // Keeps the bubble's y and moves only its x over the slot.
        Vector3 bubblePos = helpBubble.GetComponent<RectTransform>().position;
        bubblePos.x = displayers[slotId].GetComponent<RectTransform>().position.x;
        helpBubble.GetComponent<RectTransform>().position = bubblePos;
        // The slot number is stored as the bubble's data for the toggle check.
        helpBubble.Show(string.Empty, Singleton<TranslationManager>.Instance.Get("canHelpBubble", string.Empty, string.Empty), data: slotId);
    }

    private void OnDestroy()
    {
        RefreshLootBoxDisplay -= UpdateLootboxDisplay;
    }

    private void UpdateLootboxDisplay(bool _anim)
    {
        if (Singleton<GameSparksManager>.Instance == null || Singleton<GameSparksManager>.Instance.playerDetails == null || Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes == null || Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes.Length < 4)
        {
            return;
        }
        UpdateDisplayers(_anim);
    }

    private void UpdateDisplayers(bool _anim = false)
    {
        // Slot i shows lootBoxes[i]; a null entry leaves its displayer as it was.
        for (int i = 0; i < displayers.Length; ++i)
        {
            if (Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes[i] != null)
            {
                displayers[i].Init(Singleton<GameSparksManager>.Instance.playerDetails.lootBoxes[i], _anim);
            }
        }
    }

    private void Update()
    {
        // Only an alpha of exactly zero hides the container.
        if(canvasParent.alpha == 0f)
        {
            container.SetActive(false);
        }
        else
        {
            container.SetActive(true);
        }
    }
}
