/*
 * Keeps the catalog of boat color and logo decorations, plus each boat's owned and selected
 * decoration ids. Server settings fill the two catalog lists through OnServerSettings. Player
 * details and new-boat responses rebuild or extend the per-boat Owned and Selection records,
 * adding id-only placeholder entries for ids not yet in the catalog. Lookups by id go through two
 * dictionaries that map an id to its list position. _RefreshIndexes rebuilds them from the lists
 * and is called only from OnServerSettings and OnPlayerDetails. Purchases record ownership and can
 * make the bought decoration the boat's selection.
 */
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Serialization;

public class BoatsDecorationsManager : Singleton<BoatsDecorationsManager> {

    /// <summary>
    /// Per-boat record of the chosen color id and logo id; either stays null until something is
    /// selected.
    /// </summary>
    public class Selection {
        public int BoatId;
        public string ColorDecorationId;
        public string LogoDecorationId;
    }

    /// <summary>
    /// Per-boat record of owned ids, kept as strings and resolved against the catalog lists when
    /// needed.
    /// </summary>
    public class Owned {
        public int BoatId;
        public List<string> ColorDecorationIds = new List<string>();
        public List<string> LogoDecorationIds = new List<string>();
        
    }

    /// <summary>
    /// Sponsor has no list, index or selection slot in this class, so selection lookups for it
    /// return null and purchases of it return false.
    /// </summary>
    public enum DecorationType {
        Color,
        Logo,
        Sponsor
    }

    /// <summary>
    /// Catalog entry whose kind comes from its data: a non-empty color1 makes it a color, otherwise
    /// it counts as a logo. Equality goes by _id only.
    /// </summary>
    [System.Serializable]
    public class Decoration {
        public string _id;
        public int stickerPrice;
        public int xp;
        public string color1;
        public string color2;
        /// <summary>
        /// Defaults to true; FromJsonDict forces it true for logos, and false for colors whose
        /// isActive value is missing or unparsable.
        /// </summary>
        public bool isActive = true;

        public Decoration (string id = null) {
            _id = id;
        }

        /// <summary>
        /// Returns null when FromJsonDict rejects the dictionary, e.g. when _id or stickerPrice is
        /// missing.
        /// </summary>
        public static Decoration Make(Dictionary<string, object> jsonDict) {
            Decoration decoration = new Decoration();
            return decoration.FromJsonDict(jsonDict) ? decoration : null;
        }

        public static Decoration Make(string id) {
            // Builds an id-only placeholder with zero price and xp and no colors, so it reports
            // IsColor false.
            return string.IsNullOrEmpty(id) ? null : new Decoration(id);
        }

        public bool IsColor {
            get {
                return !string.IsNullOrEmpty(color1);
            }
        }

        public Color? Color1 {
            get {
                // Null means the decoration has no color; otherwise the hex string is passed to
                // ColorExtensions.FromHexa with a fresh Color.
                return string.IsNullOrEmpty(color1) ? (Color?)null : ColorExtensions.FromHexa(new Color(), color1);
            }
        }
        
        public Color? Color2 {
            get {
                return string.IsNullOrEmpty(color1) ? (Color?)null : ColorExtensions.FromHexa(new Color(), color2);
            }
        }

        /// <summary>
        /// Needs a non-empty pathToStatic in the game manager's server settings, otherwise returns
        /// null. Example: pathToStatic "static" and _id "abc" give "static/boat_logos/abc.png".
        /// </summary>
        public string LogoURL {
            get {
                GameManager manager = GameManager.Instance;
                Services.GameSparks.ResponseServerSettings response = manager != null ? manager.ServerSettingsResponse : null;
                string pathToStatic = response != null && response.serverSettings != null ? response.serverSettings.pathToStatic : null;
                if (string.IsNullOrEmpty(pathToStatic)) {
                    return null;
                }
                return string.Format("{0}/boat_logos/{1}.png", pathToStatic, _id);
            }
        }

        /// <summary>
        /// Same lookup as LogoURL but with an -SD suffix, e.g. "static/boat_logos/abc-SD.png".
        /// </summary>
        public string LogoURLSD {
            get {
                GameManager manager = GameManager.Instance;
                Services.GameSparks.ResponseServerSettings response = manager != null ? manager.ServerSettingsResponse : null;
                string pathToStatic = response != null && response.serverSettings != null ? response.serverSettings.pathToStatic : null;
                if (string.IsNullOrEmpty(pathToStatic)) {
                    return null;
                }
                return string.Format("{0}/boat_logos/{1}-SD.png", pathToStatic, _id);    
            }
        }

        /// <summary>
        /// Copies every data field, including _id, so an existing list entry can be refreshed in
        /// place and its position in the index dictionaries stays valid.
        /// </summary>
        public void Set(Decoration decoration) {
            _id = decoration._id;
            color1 = decoration.color1;
            color2 = decoration.color2;
            stickerPrice = decoration.stickerPrice;
            xp = decoration.xp;
            isActive = decoration.isActive;
        }

        /// <summary>
        /// Reads fields in order and can leave earlier fields already written when it returns
        /// false. _id and stickerPrice are required, xp falls back to 0, and a missing color1 makes
        /// a logo. Values go through ToString, so a stickerPrice of 10 parses whether it arrives as
        /// a number or as the string "10".
        /// </summary>
        public bool FromJsonDict (Dictionary<string, object> jsonDict) {
            if (jsonDict == null) {
                return false;
            }
            object val;
            // The assignment inside the condition stores _id before testing it for emptiness.
            if (!jsonDict.TryGetValue("_id", out val) || val == null || string.IsNullOrEmpty(_id = val.ToString())) {
                return false;
            }
            if (!jsonDict.TryGetValue("stickerPrice", out val) || val == null || !int.TryParse(val.ToString(), out stickerPrice)) {
                return false;
            }
            if (!jsonDict.TryGetValue("xp", out val) || val == null || !int.TryParse(val.ToString(), out xp)) {
                xp = 0;
            }
            if (!jsonDict.TryGetValue("color1", out val) || val == null || string.IsNullOrEmpty(color1 = val.ToString())) {
                color1 = null;
            }
            bool isActiveColor = !string.IsNullOrEmpty(color1);
            // color2 falls back to color1 when absent or when the entry is a logo, where that
            // gives null. Example: color1 "FF0000" with no color2 gives color2 "FF0000".
            if (!isActiveColor || !jsonDict.TryGetValue("color2", out val) || val == null || string.IsNullOrEmpty(color2 = val.ToString())) {
                color2 = color1;
            }
            // Colors stay inactive unless isActive parses as a bool such as "True" or "true";
            // logos ignore the field and are always active.
            if (isActiveColor) {
                if (!jsonDict.TryGetValue("isActive", out val) || val == null || !bool.TryParse(val.ToString(), out isActive)) {
                    isActive = false;
                }
            } else {
                isActive = true;
            }
            return true;
        }

        public override bool Equals(object obj) {
            return Equals(obj as Decoration);
        }

        /// <summary>
        /// Returns false when the other entry's _id is null or empty, so id-less entries never
        /// match. List.IndexOf in OnServerSettings relies on this id comparison.
        /// </summary>
        public bool Equals(Decoration decoration) {
            if (decoration == null || string.IsNullOrEmpty(decoration._id)) {
                return false;
            }
            return decoration._id == _id;
        }

        public override int GetHashCode() {
            return _id.GetHashCode();
        }     

        public override string ToString() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("{")
                .AppendFormat("_id : {0}, stickerPrice : {1}, xp : {2}, color1 : {3}, color2 : {4}", _id, stickerPrice, xp, color1, color2);
            return builder.Append("}").ToString();
        }
    }

    #region Serialized Properties

    /// <summary>
    /// Catalog of color decorations; the positions in this list are the values stored in
    /// m_indexesColors.
    /// </summary>
    [SerializeField]
    private List<Decoration> m_colorsDecorations = new List<Decoration>();

    /// <summary>
    /// Catalog of logo decorations; the positions in this list are the values stored in
    /// m_indexesLogos.
    /// </summary>
    [SerializeField]
    private List<Decoration> m_logosDecorations = new List<Decoration>();

    #endregion

    #region Non-Serialized Fields

    /// <summary>
    /// Each maps a decoration id to its position in the matching list. _RefreshIndexes rebuilds
    /// them, and purchases, selections and GetDecoration lookups read them.
    /// </summary>
    private Dictionary<string, int> m_indexesColors = new Dictionary<string, int>();
    private Dictionary<string, int> m_indexesLogos = new Dictionary<string, int>();

    #endregion

    #region Fields

    /// <summary>
    /// Selection record per boat id.
    /// </summary>
    [SerializeField]
    private Dictionary<int, Selection> m_selection = new Dictionary<int, Selection>();

    /// <summary>
    /// Owned record per boat id.
    /// </summary>
    [SerializeField]
    private Dictionary<int, Owned> m_owned = new Dictionary<int, Owned>();
    
    #endregion

    #region Properties

    public int NumColors {
        get { return m_colorsDecorations.Count; }
    }

    public int NumLogos {
        get { return m_logosDecorations.Count; }
    }

    public BoatsLogoLoader LogosLoader { get; private set; }

    /// <summary>
    /// Returns a shallow copy: callers may remove or reorder entries without touching the catalog,
    /// but the Decoration objects are shared.
    /// </summary>
    public List<Decoration> AllColorsDecorations => new List<Decoration>(m_colorsDecorations);
    public List<Decoration> AllLogosDecorations => new List<Decoration>(m_logosDecorations);

    #endregion

    #region Singleton Implementation

    /// <summary>
    /// After base.OnAwake, creates a child "LogoLoader" object holding the BoatsLogoLoader, then
    /// keeps this object alive across scene loads.
    /// </summary>
    protected override void OnAwake() {
        base.OnAwake();
        GameObject loaderHolder = new GameObject("LogoLoader");
        LogosLoader = loaderHolder.AddComponent<BoatsLogoLoader>();
        loaderHolder.transform.SetParent(transform, false);
        DontDestroyOnLoad(gameObject);
    }

    #endregion

    #region SERVER RESPONSE EVENTS

    /// <summary>
    /// Merges server decorations into the catalog. Each non-null entry goes to the color or logo
    /// list according to IsColor. An existing entry with the same id is updated in place; otherwise
    /// the entry is appended. Null input counts as empty, and the indexes are rebuilt at the end so
    /// appended entries become findable by id.
    /// </summary>
    public void OnServerSettings(List<Decoration> allDecorations) {
        int count = allDecorations != null ? allDecorations.Count : 0;
        List<Decoration> toAppend;
        for (int i = 0; i < count; i++) {
            Decoration decoration = allDecorations[i];
            if (decoration == null) {
                continue;
            }
            toAppend = decoration.IsColor ? m_colorsDecorations : m_logosDecorations;
            // IndexOf uses Decoration.Equals, so this matches by _id.
            int scrapedIndex = toAppend.IndexOf(decoration);
            if (scrapedIndex < 0) {
                toAppend.Add(decoration);
            } else {
                toAppend[scrapedIndex].Set(decoration);
            }
        }
        _RefreshIndexes();
    }
    
    
    /// <summary>
    /// Replaces all ownership and selection data with the player's boats. Each entry needs a nested
    /// "_id" object holding a non-zero boatId; other entries are skipped. Logos come from
    /// selectedLogo and logos, and colors from selectedColor and colors.
    /// </summary>
    public void OnPlayerDetails(List<GSData> ownedBoatsGSData) {
        
        // Clearing first means boats missing from the new data lose their records.
        m_owned.Clear();
        m_selection.Clear();

        int count = ownedBoatsGSData != null ? ownedBoatsGSData.Count : 0;
        for (int i = 0; i < count; i++) {
            GSData boatGSData = ownedBoatsGSData[i];
            if (boatGSData == null) {
                continue;
            }
            GSData idGSData = boatGSData.GetGSData("_id");
            if (idGSData == null) {
                continue;
            }
            int? optionalValue = idGSData.GetInt("boatId");
            if (!optionalValue.HasValue) {
                continue;
            }
            int boatId = optionalValue.Value;
            if (boatId == 0) {
                continue;
            }

            // LOGOS
            _SetOwnedtDecorationList(DecorationType.Logo,
                                     boatId,
                                     boatGSData.GetString("selectedLogo"),
                                     boatGSData.GetStringList("logos"),
                                     m_logosDecorations);

            // COLORS
            _SetOwnedtDecorationList(DecorationType.Color,
                                     boatId,
                                     boatGSData.GetString("selectedColor"),
                                     boatGSData.GetStringList("colors"),
                                     m_colorsDecorations);
        }
        // Rebuilds the indexes because _SetOwnedtDecorationList may have appended placeholders for
        // unknown ids.
        _RefreshIndexes();
    }

    /// <summary>
    /// Extends the records of the boat granted by a room access confirmation; existing entries for
    /// that boat are kept. Invalid responses, missing boat data and non-positive ids are ignored.
    /// </summary>
    public void OnNewBoat(Services.GameSparks.ResponseGetRoomAccessConfirmation response) {
        if (response == null || !response.IsValid) {
            return;
        }
        BoatSetupData boatData = response.givenBoat;
        if (boatData == null) {
            return;
        }
        int boatId = boatData.BoatId;
        if (boatId <= 0) {
            return;
        }
        _SetOwnedtDecorationList(DecorationType.Logo, 
                                 boatData.BoatId, 
                                 response.DecoIdSelectionLogo,
                                 response.DecosListLogos, 
                                 m_logosDecorations);
        _SetOwnedtDecorationList(DecorationType.Color, 
                                 boatData.BoatId, 
                                 response.DecoIdSelectionColor,
                                 response.DecosListColors, 
                                 m_colorsDecorations);
    }

    /// <summary>
    /// Same handling as the room access overload, for the boat given on joining a private race.
    /// </summary>
    public void OnNewBoat(Services.GameSparks.ResponsePrivateRaceJoin response) {
        if (response == null || !response.IsValid) {
            return;
        }
        BoatSetupData boatData = response.GivenBoat;
        if (boatData == null) {
            return;
        }
        int boatId = boatData.BoatId;
        if (boatId <= 0) {
            return;
        }
        _SetOwnedtDecorationList(DecorationType.Logo, 
                                 boatId, 
                                 response.DecoIdSelectionLogo,
                                 response.DecosListLogos, 
                                 m_logosDecorations);
        _SetOwnedtDecorationList(DecorationType.Color, 
                                 boatId, 
                                 response.DecoIdSelectionColor,
                                 response.DecosListColors, 
                                 m_colorsDecorations);
    }

    /// <summary>
    /// Same handling as the room access overload, for the boat given when a private race starts.
    /// </summary>
    public void OnNewBoat(Services.GameSparks.ResponsePrivateRaceStart response) {
        if (response == null || !response.IsValid) {
            return;
        }
        BoatSetupData boatData = response.GivenBoat;
        if (boatData == null) {
            return;
        }
        int boatId = boatData.BoatId;
        if (boatId <= 0) {
            return;
        }
        _SetOwnedtDecorationList(DecorationType.Logo, 
                                 boatId, 
                                 response.DecoIdSelectionLogo,
                                 response.DecosListLogos, 
                                 m_logosDecorations);
        _SetOwnedtDecorationList(DecorationType.Color, 
                                 boatId, 
                                 response.DecoIdSelectionColor,
                                 response.DecosListColors, 
                                 m_colorsDecorations);
    }

    #endregion

    #region Collection Handlers


    /// <summary>
    /// Routes by type; Sponsor, or any other value, returns false and changes nothing.
    /// </summary>
    public bool OnDecorationPurchased(int boatId, DecorationType decorationType, string decorationId, bool shouldSelect = true) {
        switch(decorationType) {
            case DecorationType.Color :
                return OnColorPurchased(boatId, decorationId, shouldSelect);
            case DecorationType.Logo :
                return OnLogoPurchase(boatId, decorationId, shouldSelect);
        }
        return false;
    }

    public bool OnColorPurchased(int boatId, string decorationId, bool shouldSelect = true) {
        return _OnDecorationPurchased(boatId, decorationId, m_colorsDecorations, m_indexesColors, shouldSelect);
    }

    public bool OnLogoPurchase(int boatId, string decorationId, bool shouldSelect = true) {
        return _OnDecorationPurchased(boatId, decorationId, m_logosDecorations, m_indexesLogos, shouldSelect);
    }

    /// <summary>
    /// Returns a copy of the color list without nulls, non-colors, and inactive colors the boat
    /// doesn't own; owned inactive colors are kept. After a removal, i and the count step back so
    /// the entry that shifted into position i is still checked.
    /// </summary>
    public List<Decoration> GetAllColorsDecorations(int boatId) {
        List<Decoration> decorations = AllColorsDecorations;
        int numDecorations = decorations != null ? decorations.Count : 0;
        for (int i = 0; i < numDecorations; ++i) {
            Decoration decoration = decorations[i];
            if (decoration == null || !decoration.IsColor || (!decoration.isActive && !IsDecorationOwned(boatId, decoration._id))) {
                decorations.RemoveAt(i);
                --i;
                --numDecorations;
            }
        }
        return decorations;
    }

    public Decoration GetSelectedColorDecoration(int boatId) {
        return _GetSelectedDecoration(DecorationType.Color, boatId);
    }

    public Decoration GetSelectedLogoDecoration(int boatId) {
        return _GetSelectedDecoration(DecorationType.Logo, boatId);
    }

    /// <summary>
    /// Looks in colors first, then in logos; returns null if neither index holds the id.
    /// </summary>
    public Decoration GetDecoration(string decorationId) {
        Decoration decoration = _GetDecoration(decorationId, m_colorsDecorations, m_indexesColors);
        if (decoration != null) {
            return decoration;
        }
        decoration = _GetDecoration(decorationId, m_logosDecorations, m_indexesLogos);
        if (decoration != null) {
            return decoration;
        }
        return null;
    }

    public Decoration GetColorDecoration(string decorationId) {
        return _GetDecoration(decorationId, m_colorsDecorations, m_indexesColors);
    }

    public Decoration GetLogosDecoration(string decorationId) {
        return _GetDecoration(decorationId, m_logosDecorations, m_indexesLogos);
    }

    /// <summary>
    /// Checks both owned lists, so the id may be a color or a logo; a boat without a record owns
    /// nothing.
    /// </summary>
    public bool IsDecorationOwned(int boatId, string decorationId) {
        Owned owned;
        if (!m_owned.TryGetValue(boatId, out owned)) {
            return false;
        }
        return owned.ColorDecorationIds.Contains(decorationId) || owned.LogoDecorationIds.Contains(decorationId);
    }

    #endregion

    #region Core Methods

    /// <summary>
    /// Resolves the id through the given list and index and creates the boat's Selection if needed.
    /// The color or logo slot is set by the decoration's own IsColor, not by which list was passed.
    /// Returns false when the id is not indexed.
    /// </summary>
    private bool _Select(int boatId, string decorationId, List<Decoration> decorations, Dictionary<string, int> indexes) {
        Decoration decoration = _GetDecoration(decorationId, decorations, indexes);
        if (decoration == null) {
            return false;
        }
        Selection selection;
        if (!m_selection.TryGetValue(boatId, out selection)) {
            selection = new Selection();
            selection.BoatId = boatId;
            selection.ColorDecorationId = null;
            selection.LogoDecorationId = null;
            m_selection.Add(boatId, selection);
        }
        if (decoration.IsColor) {
            selection.ColorDecorationId = decoration._id;
        } else {
            selection.LogoDecorationId = decoration._id;
        }
        m_selection[boatId] = selection;
        return true;
    }

    /// <summary>
    /// Returns false if the id is not in the given index, so only decorations present at the last
    /// index rebuild are accepted. Otherwise it adds the id once to the owned list that matches the
    /// decoration's kind. When shouldSelect is true, it returns _Select's result.
    /// </summary>
    private bool _OnDecorationPurchased (
        int boatId, string decorationId, List<Decoration> decorations, Dictionary<string, int> indexes, bool shouldSelect = true) {
        Decoration decoration = _GetDecoration(decorationId, decorations, indexes);
        if (decoration == null) {
            return false;
        }
        Owned owned;
        if (!m_owned.TryGetValue(boatId, out owned)) {
            owned = new Owned();
            owned.BoatId = boatId;
            m_owned.Add(boatId, owned);
        }
        if (decoration.IsColor) {
            if (!owned.ColorDecorationIds.Contains(decorationId)) {
                owned.ColorDecorationIds.Add(decorationId);
            }
            if (shouldSelect) {
                return _Select(boatId, decorationId, decorations, indexes);
            }
            return true;
        }
        if (!owned.LogoDecorationIds.Contains(decorationId)) {
            owned.LogoDecorationIds.Add(decorationId);
        }
        m_owned[boatId] = owned;
        if (shouldSelect) {
            return _Select(boatId, decorationId, decorations, indexes);
        }
        return true;
    }
    
    /// <summary>
    /// Returns null when the boat has no selection record. Otherwise it returns a dictionary of
    /// only the types that resolve; Sponsor never does, so at most Color and Logo appear.
    /// </summary>
    public Dictionary<DecorationType, Decoration> GetSelectedDecorations(int boatId) {
        Dictionary<DecorationType, Decoration> decorations = new Dictionary<DecorationType, Decoration>();
        Selection selection;
        if (!m_selection.TryGetValue(boatId, out selection)) {
            return null;
        }
        Decoration decoration;
        foreach (DecorationType type in System.Enum.GetValues(typeof(DecorationType))) {
            decoration = _GetSelectedDecoration(type, boatId);
            if (decoration != null) {
                decorations.Add(type, decoration);
            }
        }
        return decorations;
    }

    /// <summary>
    /// Goes through the index dictionaries, so a selected id that is not indexed yields null.
    /// </summary>
    private Decoration _GetSelectedDecoration(DecorationType decorationType, int boatId) {
        Selection selection;
        if (!m_selection.TryGetValue(boatId, out selection)) {
            return null;
        }
        int index = -1;
        if (decorationType == DecorationType.Color && !string.IsNullOrEmpty(selection.ColorDecorationId) && m_indexesColors.TryGetValue(selection.ColorDecorationId, out index)) {
            return m_colorsDecorations[index];
        }
        if (decorationType == DecorationType.Logo && !string.IsNullOrEmpty(selection.LogoDecorationId) && m_indexesLogos.TryGetValue(selection.LogoDecorationId, out index)) {
            return m_logosDecorations[index];
        }
        return null;
    }

    /// <summary>
    /// With an index dictionary, the lookup uses only that dictionary and never scans the list.
    /// Without one, it scans linearly and so also finds entries appended since the last rebuild. A
    /// null or empty id returns -1.
    /// </summary>
    private int _GetIndexOfDecoration(string id, List<Decoration> decorations, Dictionary<string, int> indexes = null) {
        if (string.IsNullOrEmpty(id)) {
            return -1;
        }
        if (indexes != null) {
            int decorationIndex = -1;
            if (!indexes.TryGetValue(id, out decorationIndex)) {
                return -1;
            }
            return decorationIndex;
        }
        int numDecorations = decorations.Count;
        Decoration decoration;
        for (int i = 0; i < numDecorations; i++) {
            decoration = decorations[i];
            if (decoration == null || decoration._id != id) {
                continue;
            }
            return i;
        }
        return -1;
    }

    private Decoration _GetDecoration(string decorationId, List<Decoration> decorations, Dictionary<string, int> indexes = null) {
        int index = _GetIndexOfDecoration(decorationId, decorations, indexes);
        if (index < 0) {
            return null;
        }
        return decorations[index];
    }

    /// <summary>
    /// Adds each non-empty id in decosList to the boat's owned list for the type, appending an
    /// id-only placeholder to the catalog list when the id is unknown. Missing Owned and Selection
    /// records are created first. The slot for the type is set only when a listed id equals
    /// decoIdSelection, so a selection absent from decosList leaves the slot as it was. The index
    /// dictionaries are left unchanged here.
    /// </summary>
    private void _SetOwnedtDecorationList(DecorationType type, int boatId, 
                string decoIdSelection, List<string> decosList, List<Decoration> decorations) {
        
        int index;
        int numIds = decosList != null ? decosList.Count : 0;
        Decoration decoration;
        string id;
        
        Owned owned;
        if (!m_owned.TryGetValue(boatId, out owned)) {
            owned = new Owned();
            owned.BoatId = boatId;
            m_owned.Add(boatId, owned);
        }

        Selection selection;
        if (!m_selection.TryGetValue(boatId, out selection)) {
            selection = new Selection();
            selection.BoatId = boatId;
            selection.ColorDecorationId = null;
            selection.LogoDecorationId = null;
            m_selection.Add(boatId, selection);
        }

        for (int i = 0; i < numIds; i++) {
            if (string.IsNullOrEmpty(id = decosList[i])) {
                continue;
            }
            // No index is passed, so the linear scan also sees placeholders appended earlier in
            // this loop.
            index = _GetIndexOfDecoration(id, decorations);
            if (index < 0) {
                decoration = new Decoration(id);
                decorations.Add(decoration);
            } else {
                decoration = decorations[index];
            }
            
            if (type == DecorationType.Color) {
                owned.ColorDecorationIds.Add(decoration._id);
            } else if (type == DecorationType.Logo) {
                owned.LogoDecorationIds.Add(decoration._id);
            }

            if (decoIdSelection == decoration._id) {
                if (type == DecorationType.Color) {
                    selection.ColorDecorationId = decoration._id;
                } else if (type == DecorationType.Logo) {
                    selection.LogoDecorationId = decoration._id;
                }
            }
        }

        m_selection[boatId] = selection;
        m_owned[boatId] = owned;
    }

    /// <summary>
    /// Rebuilds the id-to-position maps from the lists, skipping null entries and empty ids.
    /// Example: logos [A, null, B] give A→0 and B→2. Dictionary.Add throws if two entries in one
    /// list share an id.
    /// </summary>
    private void _RefreshIndexes(bool colors = true, bool logos = true) {
        Decoration decoration;
        if (colors) {
            m_indexesColors.Clear();
            int numColors = NumColors;
            for (int i = 0; i < numColors; ++i) {
                decoration = m_colorsDecorations[i];
                if (decoration == null || string.IsNullOrEmpty(decoration._id)) {
                    continue;
                }
                m_indexesColors.Add(decoration._id, i);
            }
        }
        if (logos) {
            m_indexesLogos.Clear();
            int numLogos = NumLogos;
            for (int i = 0; i < numLogos; ++i) {
                decoration = m_logosDecorations[i];
                if (decoration == null || string.IsNullOrEmpty(decoration._id)) {
                    continue;
                }
                m_indexesLogos.Add(decoration._id, i);
            }
        }
    }
    #endregion
}
