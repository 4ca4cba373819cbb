/*
 * Runs the marina screen: a row of pontoon tiles, one per boat, with a camera container that
 * slides along x to show one tile at a time. SetupBoats builds the tiles through SetupPontoons,
 * fills them with owned boats first and locked boats after, picks the starting tile and applies
 * the saved decorations. Setting Index clamps the selection, refreshes names, info panel,
 * navigation arrows and sails through _OnIndexUpdate, and starts a tween that Update advances each
 * frame. Level, upgrade and decoration changes are ignored until SetupBoats has finished and set
 * m_isInit.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TMPro;


public class MarinaManager : Singleton<MarinaManager> {

    /// <summary>
    /// SetupBoats reads this once to choose the first boat shown, then stores 0 back so the request
    /// is honoured only once.
    /// </summary>
    public const string PLAYER_PREF_KEY_BOAT_ID_SELECTED = "obraren.marina.boatIdSelected";

    [Header("References")]
    [SerializeField]
    private GameObject m_firstPontoon = null;
    [SerializeField]
    private Transform m_cameraContainerTransform = null;
    [SerializeField]
    private SpriteSwapButton m_buttonArrowNext = null;
    [SerializeField]
    private SpriteSwapButton m_buttonArrowPrevious = null;
    [SerializeField]
    private MarinaBoatDecorationPanel m_decorationPanelColors = null;
    [SerializeField]
    private MarinaBoatDecorationPanel m_decorationPanelLogos = null;
    [SerializeField]
    private MoreBoatInfosOnline m_moreBoatInfos = null;
    [SerializeField]
    private GameObject m_decorationPanel = null;
    [SerializeField]
    private TextMeshProUGUI m_boatNameMarina = null;
    [SerializeField]
    private TextMeshProUGUI m_boatName3D = null;
    [SerializeField]
    private MarinaBoatCustomToggle m_screenToggle = null;

    [Header("Setup")]
    [SerializeField]
    private float m_bumpAnimTimeS = 0.25f;
    /// <summary>
    /// Fraction of a tile width added to the camera target, so the camera rests slightly past the
    /// tile centre; values below 0.5 still round back to the same tile in UnclampedCameraIndex.
    /// </summary>
    [SerializeField]
    private float m_bumpDistIndexRatio = 0.1f;
    [SerializeField]
    private Transitions.Type m_transitionType = Transitions.Type.easeOut;

    /// <summary>
    /// Entry i sits at local x = i * PontoonWidth; entry 0 is the tile placed in the scene, and
    /// entries beyond the current boat count stay in the list, inactive, for reuse.
    /// </summary>
    private List<MarinaPontoon> m_pontoons = new List<MarinaPontoon>();
    /// <summary>
    /// Parallel to m_pontoons: entry i describes the boat on tile i, owned boats first, then locked
    /// ones.
    /// </summary>
    private List<MarinaBoatListManager.Data> m_orderedBoats = new List<MarinaBoatListManager.Data>();
    /// <summary>
    /// NaN marks the width as not yet measured; PontoonWidth fills it on first use.
    /// </summary>
    private float m_pontoonWidth = float.NaN;
    private Tween m_moveTween;
    /// <summary>
    /// Last index that showed a boat with a setup, or -1 when there was none; used to decide
    /// whether to play the swipe sound.
    /// </summary>
    private int m_previousIndexUpdate = -1;
    /// <summary>
    /// Set only at the end of SetupBoats; until then decoration, level and upgrade calls return
    /// early.
    /// </summary>
    private bool m_isInit;

    private int index;

    public Bounds? CurrentBounds
	{
        get
        {
            // Reads the tile under the current Index; the result stays null while that tile holds
            // no boat.
            MarinaPontoon pontoon = m_pontoons[this.Index];
            if (pontoon == null)
                return null;

            return pontoon.CurrentBounds;
        }
    }

    public float PontoonWidth
	{
        get
        {
            if (float.IsNaN(m_pontoonWidth))
            {
                // Puts tile 0 at the origin, so tile i at i * width lines up with it.
                m_firstPontoon.transform.localPosition = Vector3.zero;

                Bounds bounds = m_firstPontoon.GetComponentInChildren<MarinaPontoon>().MainPontoonMeshRenderer.bounds;
                // Extents are half sizes, so an x extent of 4 gives a tile width of 8.
                m_pontoonWidth = bounds.extents.x * 2f;
            }

            return m_pontoonWidth;
        }
    }

    /// <summary>
    /// Rounds the camera position to the nearest tile without clamping: at x = 21 with width 10
    /// this gives 2, and a camera left of the row gives a negative value.
    /// </summary>
    public int UnclampedCameraIndex => Mathf.RoundToInt(m_cameraContainerTransform.localPosition.x / this.PontoonWidth);

    public int Index
	{
        get{ return index; }
        // Before the index changes, the decoration previews on the boat being left are reapplied
        // with null, which makes ApplyDecoration look up that boat's saved colour and logo; the
        // new value is then clamped to the existing tiles, and the camera tween is retargeted.
        set
        {
            // Reset decorations preview
            this.ApplyDecoration(BoatsDecorationsManager.DecorationType.Color, null);
            this.ApplyDecoration(BoatsDecorationsManager.DecorationType.Logo, null);

            index = value;
            if (index < 0)
                index = 0;
            else if (index >= m_pontoons.Count)
                index = m_pontoons.Count - 1;

            this._OnIndexUpdate(index);

            m_moveTween = new Tween(m_cameraContainerTransform.gameObject);
            Vector3 v = m_cameraContainerTransform.localPosition;
            // Width 10, index 2 and ratio 0.1 give a target x of 21.
            v.x = this.PontoonWidth * (index + m_bumpDistIndexRatio);
            m_moveTween.TweenPos(v, m_transitionType, m_bumpAnimTimeS);
        }
    }

    public BoatDecoration CurrentBoatDecoration
    {
        get
        {
            // Before setup, the pontoon list may not yet hold a tile for Index, so null is
            // returned instead.
            if (!m_isInit)
                return null;

            GameObject boatObj = m_pontoons[Index].BoatGameObject;
            if (boatObj == null)
                return null;

            return boatObj.GetComponent<BoatDecoration>();
        }
    }

    private void Start()
	{
        // Registers the scene tile as entry 0 so SetupPontoons reuses it instead of cloning a new
        // first tile.
        m_firstPontoon.name = "PontoonTile_0";
        m_pontoons.Add(m_firstPontoon.GetComponent<MarinaPontoon>());
	}

    private void Update()
    {
        // Arrow keys move between boats only in the marina display; pressing both on the same
        // frame moves nowhere.
        if(m_screenToggle.StatusDisplay == MarinaBoatCustomToggle.DisplayStatus.Marina)
        {
            bool leftKey = Input.GetKeyDown("left");
            bool rightKey = Input.GetKeyDown("right");
            if (leftKey && !rightKey)
            {
                this.GoToPreviousPontoon();
            }
            else if(!leftKey && rightKey)
            {
                this.GoToNextPontoon();
            }
        }

        // The tween is kept while its Update returns true and dropped once it returns false.
        if (m_moveTween != null)
        {
            if (m_moveTween.Update())
                return;

            m_moveTween = null;
        }
    }

    public void SetupPontoons(int numPontoons)
    {
        // At least one tile always stays active, even with no boats.
        if (numPontoons <= 0)
            numPontoons = 1;

        // The selection is only pulled back when the camera sits outside the new tile range;
        // otherwise Index keeps its value.
        int camIndex = this.UnclampedCameraIndex;
        if (camIndex < 0)
            this.Index = 0;
        else if(camIndex >= numPontoons)
            this.Index = numPontoons - 1;

        int numPontoons_OLD = m_pontoons.Count;
        // Every existing tile is hidden first, then only the first numPontoons are shown again, so
        // surplus tiles stay hidden rather than destroyed.
        for (int i = 0; i < numPontoons_OLD; i++)
        {
            m_pontoons[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < numPontoons; i++)
        {
            if (i < numPontoons_OLD)
            {
                m_pontoons[i].gameObject.SetActive(true);
            }
            else
            {
                // New tiles are clones of the scene tile, placed one tile width apart under the
                // same parent.
                GameObject pontoon = Instantiate(m_firstPontoon);
                pontoon.name = string.Format("PontoonTile_{0}", i.ToString());
                pontoon.transform.SetParent(m_firstPontoon.transform.parent, false);
                pontoon.transform.localPosition = new Vector3(i * this.PontoonWidth, 0f, 0f);
                m_pontoons.Add(pontoon.GetComponent<MarinaPontoon>());
            }
        }
    }

    /// <summary>
    /// Coroutine that rebuilds the whole row; null arrays count as empty, so with no boats a single
    /// empty tile remains.
    /// </summary>
    public IEnumerator SetupBoats(MarinaBoatListManager.Data[] ownedBoatsData, MarinaBoatListManager.Data[] lockedBoatsData)
    {
        int numOwnedBoats = ownedBoatsData != null ? ownedBoatsData.Length : 0;
        int numLockedBoats = lockedBoatsData != null ? lockedBoatsData.Length : 0;
        this.SetupPontoons(numOwnedBoats + numLockedBoats);

        // Collects the decoration components of owned boats only, keyed by boat id, for
        // _InitDecorations.
        Dictionary<int, BoatDecoration> boatDecorationComps = new Dictionary<int, BoatDecoration>();

        m_orderedBoats.Clear();
        for (int i = 0; i < numOwnedBoats; i++)
        {
            MarinaPontoon pontoon = m_pontoons[i];
            MarinaBoatListManager.Data boatData = ownedBoatsData[i];
            pontoon.SetupBoat(boatData, false);
            m_orderedBoats.Add(boatData);

            BoatDecoration boatDecorationComp = pontoon.BoatDecoration;
            if (boatDecorationComp != null)
            {
                BoatSetupData boatSetup = boatData.BoatSetup;
                if(boatSetup != null)
                {
                    // Dictionary.Add throws if two owned boats share a boat id.
                    boatDecorationComps.Add(boatSetup.BoatId, boatDecorationComp);
                }
            }
        }
        // Locked boats take the tiles after the owned ones, so tile numOwnedBoats + i holds locked
        // boat i.
        for (int i = 0; i < numLockedBoats; i++)
        {
            MarinaPontoon pontoon = m_pontoons[numOwnedBoats + i];
            MarinaBoatListManager.Data boatData = lockedBoatsData[i];
            pontoon.SetupBoat(boatData, true);
            m_orderedBoats.Add(boatData);
        }

        // Waits one frame before choosing the starting tile.
        yield return null;

        // An id not found in the list falls back to tile 0; Index runs before m_isInit is set, so
        // its decoration reset does nothing here.
        this.Index = this.GetPontoonIndex(PlayerPrefs.GetInt(PLAYER_PREF_KEY_BOAT_ID_SELECTED, 0));
        PlayerPrefs.SetInt(PLAYER_PREF_KEY_BOAT_ID_SELECTED, 0);
        PlayerPrefs.Save();
        _InitDecorations(boatDecorationComps);

        // Only from here on do the decoration, level and upgrade methods act.
        m_isInit = true;
    }

    public void GoToNextPontoon()
    {
        this.Index += 1;
    }

    public void GoToPreviousPontoon()
    {
        this.Index -= 1;
    }

    public void RefreshCurrentPontoon(bool refreshVisual = false)
    {
        // Re-runs the index update for the same index; because the index is unchanged, no swipe
        // sound plays.
        this._OnIndexUpdate(this.Index);
        if(refreshVisual)
        {
            // Reapplies the boat's saved colour, since passing no decoration looks it up in the
            // decorations manager.
            this.ApplyDecoration(BoatsDecorationsManager.DecorationType.Color);
            // fade live boats
            GameObject go = m_pontoons[Index].BoatGameObject;
            MeshRenderer[] meshRendererList = go.GetComponentsInChildren<MeshRenderer>();
            int count = meshRendererList.Length;
            for (int i = 0; i < count; i++)
            {
                MeshRenderer meshRend = meshRendererList[i];
                if (meshRend.material.HasProperty("_Transparency"))
                {
                    // Sets full transparency value 1 on every material of the current boat that
                    // has the property, replacing the 0.75 given to locked boats in
                    // MarinaPontoon.SetupBoat.
                    meshRend.material.SetFloat("_Transparency", 1f);
                }
            }
        }
    }

    /// <summary>
    /// Updates the stored levels of the first boat with this id and returns true; returns false
    /// before setup or when no boat matches.
    /// </summary>
    public bool ApplyLevels(int boatId, int level, int downwindLevel, int upwindLevel, int manoeuvrabilityLevel, bool shouldSetStatusReady = true)
    {
        if (!m_isInit)
            return false;

        int numBoats = m_orderedBoats.Count;
        for (int i = 0; i < numBoats; i++)
        {
            MarinaBoatListManager.Data data = m_orderedBoats[i];
            BoatSetupData boatSetup = data.BoatSetup;
            if (boatSetup == null || boatSetup.BoatId != boatId)
                continue;

            if(shouldSetStatusReady)
            {
                // Marking the boat ready also clears any stored upgrade.
                boatSetup.Status = BoatSetupData.StatusType.ready;
                boatSetup.BoatUpgrade = null;
            }
            boatSetup.Level = level;
            boatSetup.DownwindLevel = downwindLevel;
            boatSetup.UpwindLevel = upwindLevel;
            boatSetup.ManoeuvrabilityLevel = manoeuvrabilityLevel;

            // Data is a value type (it is used as a nullable), so the changed copy has to be
            // stored back in the list or the update would be lost.
            data.BoatSetup = boatSetup;
            m_orderedBoats[i] = data;

            // Only the boat on screen needs its name, info and visuals refreshed right away.
            if (i == this.Index)
            {
                this.RefreshCurrentPontoon();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same search and write-back as ApplyLevels, but stores an upgrade and, by default, marks the
    /// boat as upgrading.
    /// </summary>
    public bool SetUpgrade(int boatId, BoatSetupData.Upgrade upgrade, bool shouldSetStatusUpgrading = true)
    {
        if (!m_isInit)
            return false;

        int numBoats = m_orderedBoats.Count;
        for (int i = 0; i < numBoats; i++)
        {
            MarinaBoatListManager.Data data = m_orderedBoats[i];
            BoatSetupData boatSetup = data.BoatSetup;
            if (boatSetup == null || boatSetup.BoatId != boatId)
                continue;

            if (shouldSetStatusUpgrading)
            {
                boatSetup.Status = BoatSetupData.StatusType.upgrading;
            }
            boatSetup.BoatUpgrade = upgrade;
            data.BoatSetup = boatSetup;
            m_orderedBoats[i] = data;

            if (i == this.Index)
            {
                this.RefreshCurrentPontoon();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies a colour or logo to the current boat and to the customer boat, if one exists, then
    /// syncs the two decoration panels. A null decoration means the boat's saved selection for that
    /// type. Locked boats, a missing setup or a failed apply deselect both panels instead.
    /// </summary>
    public void ApplyDecoration(BoatsDecorationsManager.DecorationType type, BoatsDecorationsManager.Decoration decorationData = null)
    {
        if (!m_isInit)
            return;

        // Check if current pontoon boat is in setup (condition for applying decoration)
		BoatDecoration marinaBoatDecoration = null;
		BoatDecoration customerBoatDecoration = null;

		MarinaBoatListManager.Data? data = this.GetCurrentBoatData();
        BoatSetupData boatSetup;
        if (!data.HasValue || (boatSetup = data.Value.BoatSetup) == null)
        {
            this._OnApplyDecorationError("Could not find the current boat setup");
            return;
        }
        if (!boatSetup.IsOwned)
        {
            this._OnApplyDecorationError();
            return;
        }

        // For a type other than Logo or Color, decorationData stays null and the overload below
        // rejects it.
        if (decorationData == null)
        {
            BoatsDecorationsManager boatDecManager = Singleton<BoatsDecorationsManager>.Instance;
            if(boatDecManager == null)
            {
                this._OnApplyDecorationError("Could not find the decorations manager");
                return;
            }

            if(type == BoatsDecorationsManager.DecorationType.Logo)
            {
                decorationData = boatDecManager.GetSelectedLogoDecoration(boatSetup.BoatId);
            }
            else if(type == BoatsDecorationsManager.DecorationType.Color)
            {
                decorationData = boatDecManager.GetSelectedColorDecoration(boatSetup.BoatId);
            }
        }

		// The marina boat and the customer manager's boat receive the same decoration; with
		// neither present the list is empty and the apply fails.
		List<BoatDecoration> boatDecorationList = new List<BoatDecoration>();
		marinaBoatDecoration = CurrentBoatDecoration;
		if(marinaBoatDecoration != null)
		{
			boatDecorationList.Add(marinaBoatDecoration);
		}

		MarinaCustomerManager customerManager = Singleton<MarinaCustomerManager>.Instance;
		if(customerManager != null)
		{
			customerBoatDecoration = customerManager.CurrentBoatDecoration;
			if(customerBoatDecoration != null)
			{
				boatDecorationList.Add(customerBoatDecoration);
			}
		}

        // Both panels are told the selection, and each panel receives it whether it is a colour or
        // a logo.
        if (this.ApplyDecoration(type, decorationData, boatDecorationList.ToArray()))
        {
            m_decorationPanelLogos.TrySetSelected(decorationData);
            m_decorationPanelColors.TrySetSelected(decorationData);
        }
        else
        {
            this._OnApplyDecorationError();
        }
    }

    /// <summary>
    /// Returns false before setup, with no targets, when the decoration's kind does not match type,
    /// or for any type besides Color and Logo. A null decoration clears that kind on every target
    /// and counts as success.
    /// </summary>
    public bool ApplyDecoration(BoatsDecorationsManager.DecorationType type, BoatsDecorationsManager.Decoration decorationData, params BoatDecoration[] boatDecorationComps)
    {
        if (!m_isInit)
            return false;

        int numBoatDecComps = boatDecorationComps != null ? boatDecorationComps.Length : 0;
        if (numBoatDecComps == 0)
            return false;

        if (type == BoatsDecorationsManager.DecorationType.Color)
        {
            if (decorationData != null)
            {
                // A logo decoration passed as a colour is rejected before any target is changed.
                if (!decorationData.IsColor)
                    return false;

                for (int i = 0; i < numBoatDecComps; i++)
                {
                    boatDecorationComps[i].SetColors(decorationData.Color1, decorationData.Color2);
                }
            }
            else
            {
                for (int i = 0; i < numBoatDecComps; i++)
                {
                    boatDecorationComps[i].SetColors(null, null);
                }
            }

            return true;
        }
        else if (type == BoatsDecorationsManager.DecorationType.Logo)
        {
            if (decorationData != null)
            {
                // Likewise a colour decoration passed as a logo is rejected.
                if (decorationData.IsColor)
                    return false;

                for (int i = 0; i < numBoatDecComps; i++)
                {
                    boatDecorationComps[i].SetIconLogo(decorationData.LogoURL, false);
                }
            }
            else
            {
                for (int i = 0; i < numBoatDecComps; i++)
                {
                    boatDecorationComps[i].SetIconLogo(null, false);
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Linear search over the ordered boats; an unknown id gives 0, the first tile, rather than an
    /// error value.
    /// </summary>
    public int GetPontoonIndex(int boatId)
    {
        int numBoats = m_orderedBoats != null ? m_orderedBoats.Count : 0;
        for (int i = 0; i < numBoats; i++)
        {
            MarinaBoatListManager.Data data = m_orderedBoats[i];
            BoatSetupData boatSetup = data.BoatSetup;
            if (boatSetup != null && boatSetup.BoatId == boatId)
                return i;
        }

        return 0;
    }

    public MarinaBoatListManager.Data? GetCurrentBoatData()
    {
        // Null before SetupBoats has filled the list or when Index points past it.
        if (Index < 0 || Index >= m_orderedBoats.Count)
            return null;

        return m_orderedBoats[this.Index];
    }

    /// <summary>
    /// Applies the saved colour, logo and country flag to each owned boat. If the decorations
    /// manager is missing, nothing is applied, flags included; a missing player country only skips
    /// the flags.
    /// </summary>
    private void _InitDecorations(Dictionary<int, BoatDecoration> boatDecorationComps)
    {
        string country = null;
        if(Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.playerDetails != null)
        {
            country = Singleton<GameSparksManager>.Instance.playerDetails.country;
        }

        BoatsDecorationsManager boatsDecManager = Singleton<BoatsDecorationsManager>.Instance;
        if(boatsDecManager == null)
            return;

        foreach (KeyValuePair<int, BoatDecoration> kv in boatDecorationComps)
        {
            int boatId = kv.Key;
            BoatDecoration boatDecorationComp = kv.Value;

            // Colors
            BoatsDecorationsManager.Decoration colorData = boatsDecManager.GetSelectedColorDecoration(boatId);
            if (colorData == null)
                boatDecorationComp.SetColors(null, null);
            else
                boatDecorationComp.SetColors(colorData.Color1, colorData.Color2);

            // Logo
            BoatsDecorationsManager.Decoration logoData = boatsDecManager.GetSelectedLogoDecoration(boatId);
            if (logoData == null)
                boatDecorationComp.SetIconLogo(null, false);
            else
                boatDecorationComp.SetIconLogo(logoData.LogoURL, false);

            // Flags
            if (!string.IsNullOrEmpty(country))
                boatDecorationComp.SetFlagLogo(CountryHelper.GetBoatFlagUrl(country), false);
        }
    }

    /// <summary>
    /// Refreshes everything that depends on the selected boat and returns whether the tile had a
    /// boat with a setup.
    /// </summary>
    private bool _OnIndexUpdate(int index)
    {
        // Counts every entry in m_orderedBoats, locked boats included, so the arrows cover the
        // whole row.
        int numOwnedBoats = m_orderedBoats != null ? m_orderedBoats.Count : 0;
        BoatSetupData boatSetup = index >= 0 && index < numOwnedBoats ? m_orderedBoats[index].BoatSetup : null;
        if (boatSetup == null)
        {
            m_moreBoatInfos.Hide();
            // Resetting to -1 makes the next valid selection silent, since the sound needs a
            // previous valid index.
            m_previousIndexUpdate = -1;
            _CheckNavigationButtonsEnability(index, numOwnedBoats);
            return false;
        }
        else
        {
            bool hasChanged = (m_previousIndexUpdate != index);

            // The first boat shown after setup (previous -1) is silent; moving from tile 0 to tile
            // 1 plays the swipe sound.
            if (hasChanged && m_previousIndexUpdate > -1)
            {
                SoundsManager soundMgr = Singleton<SoundsManager>.Instance;
                if (soundMgr != null)
                    soundMgr.PlaySound(SoundAction.Swipe);
            }

            m_previousIndexUpdate = index;

            m_boatName3D.text = boatSetup.Name;
            m_boatNameMarina.text = boatSetup.Name;

            // The info panel is shown for every boat with a setup, locked or owned.
            m_moreBoatInfos.Show(boatSetup.PrefabName);

            if (index >= 0 && index < m_pontoons.Count)
            {
                m_pontoons[index].RefreshVisual(boatSetup);
            }

            _CheckNavigationButtonsEnability(index, numOwnedBoats);
            // Decoration panels are only offered for owned boats.
            m_decorationPanel.SetActive(boatSetup.IsOwned);
            m_decorationPanelColors.Refresh();
            m_decorationPanelLogos.Refresh();

            // show sails only on the current owned boat
            for (int i = -1; ++i < m_orderedBoats.Count;)
            {
                if (m_orderedBoats[i].BoatSetup.IsOwned)
                {
                    GameObject go = m_pontoons[i].BoatGameObject;
                    SailsController sailController = go.GetComponent<SailsController>();
                    MeshRenderer[] meshRendererList = go.GetComponentsInChildren<MeshRenderer>();
                    int count = meshRendererList.Length;
                    for (int j = 0; j < count; j++)
                    {
                        MeshRenderer meshRend = meshRendererList[j];
                        if (sailController.IsSail(meshRend))
                        {
                            // Sails stay hidden on every owned boat except the one at Index;
                            // locked boats keep the sails hidden in MarinaPontoon.SetupBoat.
                            meshRend.enabled = (i == this.Index);
                        }
                    }
                }
            }

            return true;
        }
    }

    private void _CheckNavigationButtonsEnability(int index, int numOwnedBoats)
    {
        // With 3 boats, index 2 disables next and index 0 disables previous; with one boat both
        // are disabled.
        m_buttonArrowNext.IsEnabled = index < numOwnedBoats - 1;
        m_buttonArrowPrevious.IsEnabled = index > 0;
    }

    private void _OnApplyDecorationError(string msg = null)
    {
        if (!string.IsNullOrEmpty(msg))
        {
            // The pontoon is passed as the log context.
            Debug.LogErrorFormat(msg.ColorTo("cc0000"), this);
        }
        // Clearing both panels keeps them from showing a selection that was not applied.
        m_decorationPanelColors.DeselectAll();
        m_decorationPanelLogos.DeselectAll();
    }
}
