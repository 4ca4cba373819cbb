/*
 * Builds a grid of boat decoration buttons of one kind (colors or logos), previews the one the
 * player picks on the current boat, and sends the choice to the server. The _Init coroutine loads
 * the decoration list and sorts it once. It fills MarinaBoatDecorationPanelRow rows, cloning the
 * first row as needed, and records in m_indexes where each decoration id sits. Clicks come back
 * through _OnClickOnDecoration, which stores the pick, previews it through MarinaManager and
 * updates the apply and cancel buttons. _Validate checks ownership, level and stickers before
 * calling GameSparksManager.SelectDecoration, and _OnSelectDecorationResponse then refreshes one
 * button or rebuilds the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarinaBoatDecorationPanel : MonoBehaviour {
    /// <summary>
    /// Position of a decoration's button: the row within m_rows and the slot within that row. Rows
    /// build these in Set, and the panel keys them by DecorationId in m_indexes.
    /// </summary>
    public struct ButtonIndex {
        public string DecorationId;
        public int RowIndex;
        public int ButtonIndexInRow;
    }

    [SerializeField] private List<MarinaBoatDecorationPanelRow> m_rows = null;
    [SerializeField] private BoatsDecorationsManager.DecorationType m_type = BoatsDecorationsManager.DecorationType.Color;
    [SerializeField] private MarinaCustomApplyButton m_buttonApply = null;
    [SerializeField] private SpriteSwapButton m_buttonCancel = null;
    [SerializeField] private GameObject m_blocker = null;
    [SerializeField] private MarinaPopupPurchaseDecorationConfirmation m_popupConfirmation = null;
    /// <summary>
    /// When true, clicking the selected decoration again clears the selection and its preview. When
    /// false, a second click only updates the apply and cancel buttons.
    /// </summary>
    [SerializeField] bool m_canRevertOnClick = false;

    /// <summary>
    /// Decoration being previewed, which _Validate will apply. Null means nothing is picked, and
    /// _Cancel resets it to null.
    /// </summary>
    private BoatsDecorationsManager.Decoration m_currentSelectedDecoration;

    /// <summary>
    /// Maps a decoration id to its button position. It is rebuilt on each _Init run and read by
    /// TrySetSelected and _OnSelectDecorationResponse.
    /// </summary>
    private Dictionary<string, ButtonIndex> m_indexes = new Dictionary<string, ButtonIndex>();
    /// <summary>
    /// Cached list that _Init fetches only when it is null. Color panels drop it on disable because
    /// their list is fetched for the current boat id.
    /// </summary>
    private List<BoatsDecorationsManager.Decoration> m_allDecorations;
    private bool m_isInit = false;

    /// <summary>
    /// Yields null when the marina manager is missing or has no current boat, so every caller has a
    /// branch for a missing boat.
    /// </summary>
    private BoatSetupData _CurrentBoatSetup {
        get {
            MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
            if (marinaManager == null) {
                return null;
            }

            MarinaBoatListManager.Data? boatData = marinaManager.GetCurrentBoatData();
            if (boatData == null) {
                return null;
            }

            return boatData.Value.BoatSetup;
        }
    }

    //------------------------------------------------------------------------//
    // GENERIC METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Component initialization.
    /// </summary>
    private void Awake() {
        // Hides every row placed in the editor; _Init reactivates only the rows it fills.
        _Reset();

        m_buttonApply.gameObject.SetActive(false);
        if (m_buttonCancel != null) {
            m_buttonCancel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Component enabled.
    /// </summary>
    private void OnEnable() {
        CurrenciesManager currenciesManager = Singleton<CurrenciesManager>.Instance;
        if (currenciesManager != null) {
            // Returning from the shop, which _Validate opens when stickers are short, forces a
            // rebuild through Refresh.
            currenciesManager.OnShopClosedListener.AddListener(Refresh);
        }

        // Init returns false when a manager is missing or the panel is already built. In that case
        // _Init will not run, so the old selection is dropped and the buttons are bound here.
        bool hasInit = Init();
        if (!hasInit) {
            _Cancel();
            _InitApplyCancelButtons();
        }
    }

    /// <summary>
    /// Component disabled.
    /// </summary>
    private void OnDisable() {
        CurrenciesManager currenciesManager = Singleton<CurrenciesManager>.Instance;
        if (currenciesManager != null) {
            currenciesManager.OnShopClosedListener.RemoveListener(Refresh);
        }

        // Color panels drop their list and init flag so the next enable refetches colors for
        // whichever boat is current. Logo panels keep their built rows.
        if (m_type == BoatsDecorationsManager.DecorationType.Color) {
            m_allDecorations = null;
            m_isInit = false;
        }

        _Cancel();
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset() {
        // Clearing the flag and stopping coroutines aborts any half-finished _Init and makes the
        // next Init rebuild from scratch.
        m_isInit = false;

        StopAllCoroutines();

        _Cancel();

        m_buttonApply.Button.onClick.RemoveAllListeners();
        if (m_buttonCancel != null) {
            m_buttonCancel.Button.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public void Refresh() {
        Init(true);
    }

    /// <summary>
    /// Inits this instance.
    /// </summary>
    /// <param name="shouldForce">If set to <c>true</c> should force.</param>
    public bool Init(bool shouldForce = false) {
        if (Singleton<MarinaManager>.Instance == null || Singleton<MarinaCustomerManager>.Instance == null) {
            return false;
        }

        // Stops any build already running, so two _Init coroutines never interleave on m_rows and
        // m_indexes.
        StopAllCoroutines();

        if(shouldForce || !m_isInit) {
            // A coroutine cannot start on an inactive object, yet true is still returned. If the
            // panel was never built, the next OnEnable builds it because m_isInit is still false.
            if(isActiveAndEnabled) {
                StartCoroutine(_Init());
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Deselects all.
    /// </summary>
    public void DeselectAll() {
        // TrySetSelected(null) clears every row's toggles, but it does nothing before the panel is
        // built.
        if (m_currentSelectedDecoration != null) {
            TrySetSelected(null);

            m_currentSelectedDecoration = null;
        }
    }

    //------------------------------------------------------------------------//
    // OTHER METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Tries the set selected.
    /// </summary>
    /// <param name="decoration">Decoration.</param>
    public void TrySetSelected(BoatsDecorationsManager.Decoration decoration) {
        if (m_isInit == false) {
            return;
        }

        int numRows = m_rows.Count;
        MarinaBoatDecorationPanelRowButton buttonToToggle = null;
        bool decorationIsDefined = decoration != null;
        // A decoration of the other kind (a logo on a color panel, or the reverse) is handled like
        // null and clears the selection.
        bool decorationHasExpectedType = decorationIsDefined && ((m_type == BoatsDecorationsManager.DecorationType.Color) == decoration.IsColor);
        if (decorationHasExpectedType) {
            int rowIndex = -1;
            int buttonInRowIndex = -1;
            ButtonIndex index;
            if (m_indexes.TryGetValue(decoration._id, out index)) {
                rowIndex = index.RowIndex;
                buttonInRowIndex = index.ButtonIndexInRow;
                if (buttonInRowIndex >= 0 && rowIndex >= 0) {
                    buttonToToggle = m_rows[rowIndex].GetButton(buttonInRowIndex);
                }
            }
        }

        // When no matching button is found, all rows are cleared rather than leaving an old toggle
        // on.
        if (buttonToToggle == null) {
            MarinaBoatDecorationPanelRow row;
            for(int i = 0; i < numRows; i++) {
                if((row = m_rows[i]) != null) {
                    row.DeselectAll();
                }
            }
        } else {
            buttonToToggle.Toggle.ForceToggle(true);
        }
    }

    /// <summary>
    /// Inits the displayers.
    /// </summary>
    /// <returns>The initialize.</returns>
    private IEnumerator _Init() {
        BoatsDecorationsManager decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
        if (decorationsManager == null) {
            Debug.LogError("Could not find the decorations manager".ColorTo("cc0000"), this);
            yield break;
        }

        // The first row is the template for cloned rows and gives the row capacity, so m_rows must
        // hold at least one row.
        GameObject rowGoModel = m_rows[0].gameObject;

        bool shouldSortDecorations = false;
        if (m_allDecorations == null) {
            if (m_type == BoatsDecorationsManager.DecorationType.Color) {
                BoatSetupData currentBoat = _CurrentBoatSetup;
                // Colors are fetched for the current boat when there is one; otherwise the full
                // color list is used.
                m_allDecorations = currentBoat != null ? decorationsManager.GetAllColorsDecorations(currentBoat.BoatId) : decorationsManager.AllColorsDecorations;
            } else if(m_type == BoatsDecorationsManager.DecorationType.Logo) {
                m_allDecorations = decorationsManager.AllLogosDecorations;
            } else {
                m_allDecorations = new List<BoatsDecorationsManager.Decoration>();
            }

            shouldSortDecorations = true;
        }

        int numDecorations = m_allDecorations.Count;
        int numMaxButtonsPerRow = m_rows[0].NumMaxButtons;
        // Example with 4 slots per row: 10 decorations give ceil(2.5) = 3 rows with 10 - 4*2 = 2
        // in the last row, and 8 decorations give 2 full rows. With 0 decorations no row is
        // filled, and all rows are hidden below.
        int numRows = Mathf.CeilToInt(numDecorations / (float)numMaxButtonsPerRow);
        int numButtonsInLastRow = numRows == 1 ? numDecorations : numDecorations - (numMaxButtonsPerRow * (numRows - 1));
        if (numButtonsInLastRow == 0) {
            numButtonsInLastRow = numMaxButtonsPerRow;
        }

        if (shouldSortDecorations) {
            // Sorts the freshly fetched list in place: nulls last, then by xp ascending, then
            // stickerPrice ascending, then by hash code for otherwise equal entries.
            m_allDecorations.Sort((deco1, deco2) => {
                if (deco1 == null) {
                    if (deco2 == null) {
                        return 0;
                    }
                    return 1;
                }
                if (deco2 == null) {
                    return -1;
                }
                if (deco1.xp != deco2.xp) {
                    return deco1.xp - deco2.xp;
                }
                if (deco1.stickerPrice != deco2.stickerPrice) {
                    return deco1.stickerPrice - deco2.stickerPrice;
                }
                return deco1.GetHashCode() - deco2.GetHashCode();
            });
            // Yielding spreads the build over frames: one after the sort and one after each row.
            yield return null;
        }

        // Cleared because the positions are recomputed below and may differ from the last build.
        m_indexes.Clear();

        for (int i = 0, iterator = 0; i < numRows; i++, iterator += numMaxButtonsPerRow) {
            GameObject rowGo;
            MarinaBoatDecorationPanelRow row;
            if (i >= m_rows.Count) {
                // Extra rows are cloned from the first row under the same parent. Passing false to
                // SetParent keeps the clone's local layout values.
                rowGo = Instantiate(rowGoModel);

                rowGo.transform.SetParent(rowGoModel.transform.parent, false);

                row = rowGo.GetComponent<MarinaBoatDecorationPanelRow>();
                m_rows.Add(row);
            } else {
                row = m_rows[i];
                rowGo = row.gameObject;
            }

            rowGo.name = string.Format("Row_{0}", i);

            rowGo.SetActive(true);

            // Each row gets a full slice except the last. With 10 decorations and 4 slots, the
            // ranges are (0,4), (4,4) and (8,2).
            List<ButtonIndex> buttonIndexes = row.Set(i, m_allDecorations.GetRange(iterator, i < numRows - 1 ? numMaxButtonsPerRow : numButtonsInLastRow), _OnClickOnDecoration, m_type);
            int numIndexes = buttonIndexes.Count;
            for (int j = 0; j < numIndexes; j++) {
                ButtonIndex buttonIndexData = buttonIndexes[j];
                // Uses indexer assignment, so a duplicate id keeps the position written last.
                m_indexes[buttonIndexData.DecorationId] = buttonIndexData;
            }
            yield return null;
        }

        int totalNumRows = m_rows.Count;
        // Hides rows left over from an earlier, larger build.
        for (int i = numRows; i < totalNumRows; i++) {
            m_rows[i].gameObject.SetActive(false);
        }

        // From here the panel accepts selections. The preview is reset and the buttons are rebound
        // after every build.
        m_isInit = true;
        _Cancel();
        _InitApplyCancelButtons();
    }

    /// <summary>
    /// Resets the component.
    /// </summary>
    private void _Reset() {
        int numRows = m_rows.Count;
        for (int i = 0; i < numRows; i++) {
            m_rows[i].gameObject.SetActive(false);
            m_rows[i].name = string.Format("Row_{0}", i);
        }
    }

    /// <summary>
    /// Called when click on decoration.
    /// </summary>
    /// <param name="decoration">Decoration.</param>
    private void _OnClickOnDecoration(BoatsDecorationsManager.Decoration decoration) {
        // Ignores clicks coming from a decoration of the other kind.
        if ((decoration.IsColor && m_type != BoatsDecorationsManager.DecorationType.Color) || (!decoration.IsColor && m_type == BoatsDecorationsManager.DecorationType.Color)) {
            return;
        }

        // Compares ids, so a different object with the same id counts as the current selection,
        // and two nulls count as equal.
        bool isAlreadySelected = (decoration != null ? decoration._id : null) == (m_currentSelectedDecoration != null ? m_currentSelectedDecoration._id : null);
        if (!m_canRevertOnClick) {
            if (isAlreadySelected) {
                _SetApplyCancelButtons();
                return;
            }

            m_currentSelectedDecoration = decoration;
        } else {
            m_currentSelectedDecoration = isAlreadySelected ? null : decoration;
        }

        MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
        if(marinaManager != null) {
            // Previews the new selection on the boat; null removes the preview when a toggle-off
            // click cleared it.
            marinaManager.ApplyDecoration(m_type, m_currentSelectedDecoration);
        }

        _SetApplyCancelButtons();
    }

    /// <summary>
    /// Inits the apply cancel buttons.
    /// </summary>
    private void _InitApplyCancelButtons() {
        // Listeners are removed before being added, so repeated builds do not stack handlers.
        _SetApplyCancelButtons();
        m_buttonApply.Button.onClick.RemoveAllListeners();
        if (m_buttonCancel != null) {
            m_buttonCancel.Button.onClick.RemoveAllListeners();
        }

        m_buttonApply.Button.onClick.AddListener(_Validate);
        if (m_buttonCancel != null) {
            m_buttonCancel.Button.onClick.AddListener(_Cancel);
        }
    }

    /// <summary>
    /// Sets the buttons.
    /// </summary>
    private void _SetApplyCancelButtons() {
        // With no boat, the apply button is reset and cancel is disabled. Otherwise cancel is
        // enabled only when the apply button reports that Set took this selection.
        BoatSetupData currentBoat = _CurrentBoatSetup;
        if (currentBoat == null) {
            m_buttonApply.Reset(true);
            if (m_buttonCancel != null) {
                m_buttonCancel.IsEnabled = false;
            }
        } else {
            bool isSetApply = m_buttonApply.Set(currentBoat.BoatId, m_currentSelectedDecoration, m_type);
            if (m_buttonCancel != null) {
                m_buttonCancel.IsEnabled = isSetApply;
            }
        }

        // Shown on first use; Awake hides both buttons until then.
        m_buttonApply.gameObject.SetActive(true);

        if (m_buttonCancel != null) {
            m_buttonCancel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Validate this instance.
    /// </summary>
    private void _Validate() {
        if (m_currentSelectedDecoration == null) {
            _Cancel();
            return;
        }

        BoatsDecorationsManager decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
        if (decorationsManager == null) {
            Debug.LogError("Could not find the boats decoration manager".ColorTo("cc0000"), this);
            _Cancel();
            return;
        }

        BoatSetupData currentBoat = _CurrentBoatSetup;
        if (currentBoat == null) {
            Debug.LogError("Could not find the current boat setup".ColorTo("cc0000"), this);
            _Cancel();
            return;
        }

        GameSparksManager gameSparksManager = Singleton<GameSparksManager>.Instance;
        if (gameSparksManager == null) {
            Debug.LogError("Could not find the gamesparks manager".ColorTo("cc0000"), this);
            _Cancel();
            return;
        }

        gameSparksManager = Singleton<GameSparksManager>.Instance;
        if (gameSparksManager == null) {
            Debug.LogError("Could not find the gamesparks manager".ColorTo("cc0000"), this);
            _Cancel();
            return;
        }

        int currentBoatId = currentBoat.BoatId;

        string decorationId = m_currentSelectedDecoration._id;

        // Deferred so it can run now or after the confirmation popup. It captures the boat and
        // decoration ids at this point, so a later change of selection does not alter the request.
        Action onValidationAction = () => {
            if(!gameSparksManager.SelectDecoration(_OnSelectDecorationResponse, currentBoatId, decorationId, m_type)) {
                _Cancel();
                return;
            }

            // The blocker and disabled buttons stay until the server replies;
            // _OnSelectDecorationResponse hides the blocker.
            m_blocker.SetActive(true);
            m_buttonApply.IsEnabled = false;
            if (m_buttonCancel != null) {
                m_buttonCancel.IsEnabled = false;
            }
        };

        // Owned decorations skip the level and price checks and go straight to the request.
        bool decorationIsAlreadyOwned = decorationsManager.IsDecorationOwned(currentBoat.BoatId, decorationId);

        if (!decorationIsAlreadyOwned) {
            PlayerDetails playerDetails = gameSparksManager != null ? gameSparksManager.playerDetails : null;
            PlayerDetails.XPData playerDetailsXpData = playerDetails != null ? playerDetails.XP : null;
            // When the player's level is below the decoration's xp, this returns without
            // cancelling, so the preview and selection stay.
            if (playerDetailsXpData == null || playerDetailsXpData.level < m_currentSelectedDecoration.xp) {
                return;
            }

            if (m_currentSelectedDecoration.stickerPrice > 0) {
                CurrenciesManager currenciesManager = Singleton<CurrenciesManager>.Instance;
                if (currenciesManager == null) {
                    Debug.LogError("Could not find the currencies manager".ColorTo("cc0000"), this);
                    _Cancel();
                    return;
                }

                int numStickers = currenciesManager.NumStickers;
                // Too few stickers opens the shop instead. Closing the shop triggers Refresh
                // through the listener added in OnEnable.
                if (numStickers < m_currentSelectedDecoration.stickerPrice) {
                    currenciesManager.OpenShop(VirtualGoodType.stickers);
                    return;
                }

                // Paid decorations go through the confirmation popup, which runs the action when
                // confirmed.
                m_popupConfirmation.Show(onValidationAction, m_currentSelectedDecoration);
                return;
            }
        }

        // Reached for owned decorations, and for free ones the player's level allows.
        onValidationAction();
    }

    /// <summary>
    /// Cancel this instance.
    /// </summary>
    private void _Cancel() {
        // The selection and preview are cleared only when the marina manager exists; the buttons
        // are updated either way.
        MarinaManager marinaManager = Singleton<MarinaManager>.Instance;
        if(marinaManager != null) {
            m_currentSelectedDecoration = null;
            marinaManager.ApplyDecoration(m_type, null);
        }

        _SetApplyCancelButtons();
    }

    /// <summary>
    /// Raises the select decoration response event.
    /// </summary>
    /// <param name="response">Response.</param>
    private void _OnSelectDecorationResponse(Services.GameSparks.ResponseSelectDecoration response) {
        // Hidden first so that the failure path also unblocks the UI.
        m_blocker.SetActive(false);

        if (response == null || !response.IsValid) {
            _Cancel();
            return;
        }

        CurrenciesBalance newBalance = response.NewPlayerBalance;
        if (newBalance != null) {
            CurrenciesManager currenciesManager = Singleton<CurrenciesManager>.Instance;
            if (currenciesManager != null) {
                currenciesManager.SetCurrencies(newBalance, true, 1f, Transitions.Type.easeOut);
            }
        }

        BoatsDecorationsManager decorationsManager = Singleton<BoatsDecorationsManager>.Instance;
        ButtonIndex buttonIndex;
        // When the purchase is recorded and the button is found, only that button is refreshed and
        // toggled on. Every other outcome falls through to a full rebuild.
        if (decorationsManager != null && decorationsManager.OnDecorationPurchased(response.BoatId, response.DecorationType, response.DecorationId, true)
            && m_indexes.TryGetValue(response.DecorationId, out buttonIndex)) {
                MarinaBoatDecorationPanelRow row = m_rows[buttonIndex.RowIndex];
            if (row != null) {
                MarinaBoatDecorationPanelRowButton button = row.GetButton(buttonIndex.ButtonIndexInRow);
                if (button != null) {
                    button.Refresh(false);
                    button.Toggle.ForceToggle(true);
                    return;
                }
            }
        }

        Init(true);
    }
}
