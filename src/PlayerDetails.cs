/*
 * Builds the client's player profile from a GameSparks account-details response and keeps it in
 * step with later server updates. The constructor reads the response's scriptData node into nested
 * XP, Elo, talririx, loot-box and promo-pack records and merges profile fields with a UserInfos
 * object. It also pushes side effects out to singletons: the translation manager, currencies
 * manager, time offset, server-settings fetch, boat managers and the XP bar. After construction,
 * AddLootbox, MergeWith and MergeSummary apply incremental data to the same fields. The
 * SchoolLevel, DisplayedCountry and TALRIRIX properties reconcile values held both here and in
 * userInfos.
 */
using UnityEngine;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;
using MiniJSON;

public class PlayerDetails : AccountDetailsResponse
{
    #region Class definition <XPData>
    /// <summary>
    /// Experience record: level and points come from the server, and the remaining fields are
    /// filled only by GetCurrentLevelProgression.
    /// </summary>
    [System.Serializable]
    public class XPData : GSData
    {
        public XPData(GSData data) : base(data)
        {
            // Missing keys default to 0, so a record built from an empty GSData, as the
            // parameterless constructor does, starts at level 0 with 0 points.
            level = data.GetInt("level") ?? 0;
            points = data.GetLong("points") ?? 0;
        }

        public XPData() : this(new GSData())
        {
        }

        public int level;

        public long points;

        public float levelProgression;

        public float nextLevelPoints;

        public bool isProgressive;

        public float addedLevelProgression;

        /// <summary>
        /// Returns the level plus the fraction of it reached, using xpLevels[level] as the points
        /// needed for that level, and caches the result in levelProgression and nextLevelPoints.
        /// When xpLevels is null or has no entry for this level, it returns 1 and leaves every
        /// field untouched. Example: level 3, 50 points and xpLevels[3] = 200 give 50 / 200 + 3 =
        /// 3.25.
        /// </summary>
        public float GetCurrentLevelProgression(SerializableServerSettings.XPSettings xpSettings, XPData oldXP = null)
        {
            float res = 1;
            if(xpSettings.xpLevels != null && xpSettings.xpLevels.Count > level)
            {
                nextLevelPoints = xpSettings.xpLevels[level];
                res = points / nextLevelPoints;
                res += (float)level;
                levelProgression = res;
                isProgressive = false;
                addedLevelProgression = 0;
                // With a previous record, addedLevelProgression holds the gain since that record;
                // MergeSummary passes one in after adding XP.
                if(oldXP != null)
                {
                    // A previous record whose progression was never computed (still 0) is computed
                    // first, from the same settings and against its own level.
                    if(oldXP?.levelProgression == 0)
                    {
                        oldXP.GetCurrentLevelProgression(xpSettings);
                    }
                    isProgressive = true;
                    // If the old value is above the new one, it is lowered by a whole level before
                    // subtracting, and this changes oldXP itself. Example: old 3.9 and new 3.25
                    // make old 2.9, giving an added progression of 0.35.
                    if(oldXP.levelProgression > levelProgression)
                        oldXP.levelProgression -= 1;
                    addedLevelProgression = levelProgression - oldXP.levelProgression;
                }
            }
            return res;
        }
    }
    #endregion
    #region Class definition <EloData>
    /// <summary>
    /// Missing keys default to 0. MergeSummary raises maxPoints whenever points pass it.
    /// </summary>
    [System.Serializable]
    public class EloData : GSData
    {
        public EloData(GSData data) : base(data)
        {
            points = data.GetLong("points") ?? 0;
            maxPoints = data.GetLong("maxPoints") ?? 0;
            nbRace = data.GetInt("nbRace") ?? 0;
        }
        public EloData() : this(new GSData())
        {
        }

        public long points;
        public long maxPoints;
        public int nbRace;
    }
    #endregion

    #region Class definition <TalririxData>
    [System.Serializable]
    public class TalririxData : GSData
    {
        public TalririxData(GSData data) : base(data)
        {
            points = data.GetLong("points") ?? 0;
            registered = data.GetLong("registered") ?? 0;
            qualified = data.GetLong("qualified") ?? 0;
        }
        public TalririxData() : this(new GSData())
        {
        }

        /// <summary>
        /// Exposes the stored long flags as booleans: any non-zero value reads as true, and setting
        /// writes 1 or 0.
        /// </summary>
        public bool isRegistred { 
            get { return registered != 0; } 
            set { registered = value ? 1 : 0; }
        }
        public bool isQualified { 
            get { return qualified != 0; } 
            set { qualified = value ? 1 : 0; }
        }
        
        public long points;
        public long registered;
        public long qualified;
    }
    #endregion

    #region Class definition <LootBox>
    /// <summary>
    /// State comes from which keys are present. "time" gives locked, and "ts" gives unlocked,
    /// winning when both exist because it is checked second. An empty or missing "canId" forces
    /// empty over either. With none of these keys, the field initializer's empty state remains.
    /// </summary>
    [System.Serializable]
	public class LootBox : GSData
    {
        public LootBox(GSData data, int _slot)
        {
            if (data.ContainsKey("time"))
            {
                state = LootBoxState.locked;
                lockedTime = data.GetLong("time") ?? 0;
            }
            if (data.ContainsKey("ts"))
            {
                state = LootBoxState.unlocked;
                // The "ts" value is divided by 1000 before storage, so 5000 becomes 5; lockedTime
                // is stored as received.
                unlockedTime = (data.GetLong("ts") ?? 0) / 1000;
            }
            type = data.GetString("canId");
            if(string.IsNullOrEmpty(type))
            {
                state = LootBoxState.empty;
            }
            slot = _slot;
            // Boxes built from the initial profile start with firstTime false, while AddLootbox
            // and MergeSummary set it to true.
            firstTime = false;
        }

        public long unlockedTime;
        public long lockedTime;
        public string type;
        public int slot;
        public bool firstTime;
        public LootBoxState state = LootBoxState.empty;
    }
    #endregion

    #region Class definition <PromoPack>
    /// <summary>
    /// Missing numeric keys default to 0, and endOfPromo is divided by 1000 like the loot-box "ts"
    /// value.
    /// </summary>
    [System.Serializable]
    public class PromoPack : GSData
	{
        public PromoPack(GSData data)
        {
            tiers = data.GetInt("tiers") ?? 0;
            price = data.GetFloat("price") ?? 0;
            nbGold = data.GetInt("nbGold") ?? 0;
            nbStickers = data.GetInt("nbStickers") ?? 0;
            nbTokens = data.GetInt("nbTokens") ?? 0;
            discount = data.GetInt("discount") ?? 0;
            productId = data.GetString("productId");
			endOfPromo = (data.GetLong("endOfPromo") ?? 0) / 1000;
            trad = data.GetString("trad");
        }

        public int tiers;

        public float price;

        public int nbGold;

        public int nbStickers;

        public int nbTokens;

        public int discount;

        public string productId;

        public long endOfPromo;

        public string trad;
	}
    #endregion

    public enum SignInStates
    {
        none,
        registered,
        firstAuth,
        regularAuth
    }

    /// <summary>
    /// Both version strings are set to empty rather than left null when scriptData lacks them, and
    /// localisationVersion is passed to every language change.
    /// </summary>
    public string localisationVersion = string.Empty;
    public string boatFlagsVersion = string.Empty;
    /// <summary>
    /// Backing value for SchoolLevel; -1 means no level, and the property keeps it in step with
    /// userInfos.schoolLevel.
    /// </summary>
    private int m_schoolLevel = -1;
    public XPData XP;

    public EloData elo;

    public TalririxData talririx;

    public LootBox[] lootBoxes;

	public PromoPack promoPack;

	public string country;

	public string sex;

	public bool isCertified;

	public string oldDisplayName;

    public SignInStates SignInState;

    
    public CurrenciesBalance FirstAuthLootboxGift;

    public UserInfos userInfos;
    public int talririxRank;
    public bool IsSurveyAnswered;

    public long UserCreationTSMS;

    public CertificationRequestStatus certificationRequestStatus;

    /// <summary>
    /// Everything beyond the base parse and the default userInfos depends on a scriptData node;
    /// without one, every field below keeps its default and no manager is touched. Order matters
    /// here. userInfos must be filled before the country, sex, certification and school-level steps
    /// read back from it. localisationVersion must be set before the language step uses it.
    /// </summary>
    public PlayerDetails(GSData data) : base(data)
    {
        GSData scriptData = data.GetGSData("scriptData");
        userInfos = new UserInfos().FromDefault();
        if (scriptData != null)
        {
            // --- UserInfos ---
            GSData userInfosGsData = scriptData.GetGSData("tempUserInfos");
            // Temporary credentials take precedence: when "tempUserInfos" exists,
            // "additionalInfos" is not read at all.
            if (userInfosGsData != null)
            {
                userInfos.FromJsonDict(Json.Deserialize(userInfosGsData.JSON) as Dictionary<string, object>);
                userInfos.HasTempCredentials = true;
                userInfos.IsRegisteredNullable = false;
            }
            else
            {
                userInfosGsData = scriptData.GetGSData("additionalInfos");
                if (userInfosGsData != null)
                {
                    // IsRegisteredNullable becomes true only when the dictionary parse reports
                    // success; otherwise it is left as it was.
                    if (userInfos.FromJsonDict(Json.Deserialize(userInfosGsData.JSON) as Dictionary<string, object>))
                    {
                        userInfos.IsRegisteredNullable = true;
                    }
                    userInfos.HasTempCredentials = false;
                }
            }

            
            // A missing email falls back to the one saved in PlayerPrefs, lowercased and trimmed.
            // Whichever value results is cleared if it fails the email check.
            if (string.IsNullOrEmpty(userInfos.email))
            {
                string email = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey);
                if (!string.IsNullOrEmpty(email))
                    userInfos.email = email.ToLower().Trim();
            }
            if (!RegexUtils.IsValidEmail(userInfos.email))
            {
                userInfos.email = null;
            }

            // --- ELO
            if (scriptData.ContainsKey("elo"))
            {
                elo = new EloData(scriptData.GetGSData("elo"));
            }

            // --- TALRIRIX
            if (scriptData.ContainsKey("talririx"))
            {
                talririx = new TalririxData(scriptData.GetGSData("talririx"));
            }

            // --- XP
            if (scriptData.ContainsKey("XP"))
            {
                XP = new XPData(scriptData.GetGSData("XP"));
            }
            // This runs even when "XP" is missing. In that case XP is still null, so the bar
            // is left as it is.
            _RefreshXPDisplay();

            // --- Slots
            if (scriptData.ContainsKey("slots"))
            {
                List<GSData> slots = scriptData.GetGSDataList("slots");

                // Loot boxes are built only when exactly four slots arrive. Any other count leaves
                // lootBoxes null, which IsFullOfLootbox reports as not full.
                if (slots.Count == 4)
                {
                    int index = -1;
                    lootBoxes = new LootBox[slots.Count];
                    while (++index < slots.Count)
                    {
                        lootBoxes[index] = new LootBox(slots[index], index);
                    }
                }
            }

            // --- PromoPack
            if (scriptData.ContainsKey("promoPack"))
            {
                promoPack = new PromoPack(scriptData.GetGSData("promoPack"));
            }

            
            if ((localisationVersion = scriptData.GetString("localisationVersion")) == null)
            {
                localisationVersion = string.Empty;
            }
            
            if ((boatFlagsVersion = scriptData.GetString("boatFlagsVersion")) == null)
            {
                boatFlagsVersion = string.Empty;
            }

            // --- Langage
            TranslationManager trad = TranslationManager.Instance;
            if (trad != null)
            {
                // A language code from scriptData wins over the device language. The older
                // "languageCode" branch is an else, so it is ignored whenever "systemLanguageCode"
                // exists, even when that code is unsupported; in that case the device language is
                // used.
                bool hasApplicationLanguageBeenApplied = false;
                // new way to handle language
                if (scriptData.ContainsKey("systemLanguageCode"))
                {
                    SystemLanguage? systemLanguage = Languages.ToSystemLanguage(scriptData.GetString("systemLanguageCode"));
                    SupportedLanguage supportedLanguage;
                    if (systemLanguage.HasValue && systemLanguage.Value.IsSupported(out supportedLanguage))
                    {
                        trad.ChangeLanguage(supportedLanguage.systemLanguage, false, localisationVersion);
                        hasApplicationLanguageBeenApplied = true;
                    }
                }
                // old way to handle language
                else if (scriptData.ContainsKey("languageCode"))
                {
                    string sLanguage = scriptData.GetString("languageCode");
                    if(!string.IsNullOrEmpty(sLanguage))
                    {
                        SupportedLanguage? language = StringExtensions.ToSystemLanguage(sLanguage, null);
                        if (language != null)
                        {
                            if (language.Value.IsValid)
                            {
                                trad.ChangeLanguage(language.Value.systemLanguage, false, localisationVersion);
                                hasApplicationLanguageBeenApplied = true;
                            }
                        }
                    }
                }

                if (!hasApplicationLanguageBeenApplied)
                {
                    trad.ChangeLanguage(Application.systemLanguage, false, localisationVersion);
                }
            }

            // --- sex & country
            if (scriptData.ContainsKey("country"))
            {
                // For country, sex and certification, a value in scriptData overwrites userInfos.
                // Without one, the field is copied from userInfos, so both sides agree afterwards.
                // oldDisplayName is set only when present.
                country = scriptData.GetString("country");
                userInfos.country = country;
            }
            else
            {
                country = userInfos.country;
            }
            if (scriptData.ContainsKey("sex"))
            {
                sex = scriptData.GetString("sex");
                userInfos.sex = sex;
            }
            else
            {
                sex = userInfos.sex;
            }

            if(scriptData.ContainsKey("isCertified"))
            {
                isCertified = scriptData.GetBoolean("isCertified") ?? false;
                userInfos.isCertified = isCertified;
            }
            else
            {
                isCertified = userInfos.isCertified;
            }
            
            if(scriptData.ContainsKey("oldDisplayName"))
            {
                oldDisplayName = scriptData.GetString("oldDisplayName");
                userInfos.oldDisplayName = oldDisplayName;
            }

            // --- School level
            SchoolLevel = scriptData.GetInt("schoolLevel") ?? -1;

            // --- currencies
            CurrenciesManager currenciesManager = CurrenciesManager.Instance;
            // A missing balance still resets the currencies manager, to an empty
            // CurrenciesBalance.
            if (scriptData.ContainsKey("balance"))
            {
                if (currenciesManager != null)
                {
                    currenciesManager.SetCurrencies(new CurrenciesBalance(scriptData.GetGSData("balance")));
                    Debug.LogFormat("Currencies : {0}", currenciesManager.PlayerBalance.ToString());
                }
                else
                {
                    Debug.LogError("Could not set currencies as currencies manager could not be found (1)");
                }
            }
            else
            {
                if (currenciesManager != null)
                {
                    currenciesManager.SetCurrencies(new CurrenciesBalance());
                }
                else
                {
                    Debug.LogError("Could not set currencies as currencies manager could not be found (2)");
                }
            }

            // --- Server time
            if (scriptData.GetLong("now") != null)
            {
                // The offset is server time minus the uncorrected client clock: server 1000500 and
                // client 1000000 give +500 ms.
                long ts = TimeUtils.UnixTimeStampNowUncorrected;
                TimeUtils.ClientServerTimeDiffMS = scriptData.GetLong("now").Value - ts;
                Debug.LogWarning("diff with server ts " + TimeUtils.ClientServerTimeDiffMS);
            }
            else
            {// Reached an error if server time is not given.
                TimeUtils.ClientServerTimeDiffS = 0;
            }
            Debug.LogFormat("Time diff between client and server is {0} ms.".ColorTo("ffcc22"), TimeUtils.ClientServerTimeDiffMS);

            talririxRank = scriptData.GetInt("talririxRank") ?? 0;            

            // -- ServerSettings
            long serverSettingsLastUpdate = scriptData.GetLong("serverSettingsLastUpdate") ?? 0;
            // The settings request receives the server's last-update stamp, or 0 when absent.
            GameManager.Instance.GetServerSettings(serverSettingsLastUpdate);

            // -- Boats
            if (scriptData.ContainsKey("boats"))
            {
                // The same boat list goes to both the boats list manager and the decorations
                // manager, and each is skipped if its instance doesn't exist.
                List<GSData> boatsData = scriptData.GetGSDataList("boats");

                BoatsListManager boatsListManager = BoatsListManager.Instance;
                if (boatsListManager != null)
                {
                    boatsListManager.OnPlayerDetails(boatsData);
                }
                BoatsDecorationsManager boatsDeco = BoatsDecorationsManager.Instance;
                if (boatsDeco != null)
                {
                    boatsDeco.OnPlayerDetails(boatsData);
                }
            }
            else
            {
                Debug.LogError("Could not get player's boats");
            }

            // --
            if (scriptData.ContainsKey("signInState"))
            {
                string sState = scriptData.GetString("signInState");
                // Enum.TryParse without ignoreCase must match a member name exactly, such as
                // "firstAuth", or a numeric value. Anything else, or a missing key, gives none.
                if (!System.Enum.TryParse(sState, out SignInState))
                {
                    SignInState = SignInStates.none;
                }
            }
            else
            {
                SignInState = SignInStates.none;
            }

            // Null when no first-auth gift was sent.
            FirstAuthLootboxGift = scriptData.ContainsKey("firstAuthLootboxGift") ? new CurrenciesBalance(scriptData.GetGSData("firstAuthLootboxGift")) : null;

            IsSurveyAnswered = scriptData.GetBoolean("isSurveyAnswered") ?? false;

            UserCreationTSMS = scriptData.GetLong("created") ?? 0;

            // Any status that doesn't parse as a CertificationRequestStatus member, including a
            // missing one, becomes none.
            if (!System.Enum.TryParse(scriptData.GetString("certificationRequestStatus") , out certificationRequestStatus))
            {
                certificationRequestStatus = CertificationRequestStatus.none;
            }
        }
    }

    /// <summary>
    /// True only when there is at least one slot and none is empty; a null or zero-length array
    /// reports false.
    /// </summary>
    public bool IsFullOfLootbox()
    {
        if (lootBoxes != null && lootBoxes.Length > 0)
        {
            int index = -1;
            while (++index < lootBoxes.Length)
            {
                if(lootBoxes[index].state == LootBoxState.empty)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fills one slot from a payload addressed by "slotId", ignoring ids that are missing or
    /// outside 0 to Length - 1. It follows the LootBox constructor's precedence but reads "endTS"
    /// where the constructor reads "ts", and it marks the slot firstTime.
    /// </summary>
    public void AddLootbox(GSData lootboxData)
    {
        if(lootboxData != null)
        {
            int? idLootbox = lootboxData.GetInt("slotId");
            if (idLootbox != null && idLootbox >= 0 && idLootbox < lootBoxes.Length)
            {
                if (lootboxData.ContainsKey("time"))
                {
                    lootBoxes[idLootbox.Value].state = LootBoxState.locked;
                    lootBoxes[idLootbox.Value].lockedTime = lootboxData.GetLong("time") ?? 0;
                }
                if (lootboxData.ContainsKey("endTS"))
                {
                    lootBoxes[idLootbox.Value].state = LootBoxState.unlocked;
                    lootBoxes[idLootbox.Value].unlockedTime = (lootboxData.GetLong("endTS") ?? 0) / 1000;
                }

                lootBoxes[idLootbox.Value].type = lootboxData.GetString("canId");
                if (string.IsNullOrEmpty(lootBoxes[idLootbox.Value].type))
                {
                    lootBoxes[idLootbox.Value].state = LootBoxState.empty;
                }

                lootBoxes[idLootbox.Value].slot = idLootbox.Value;
                lootBoxes[idLootbox.Value].firstTime = true;
            }
        }
    }

    /// <summary>
    /// The getter and the setter both keep the larger of this value and userInfos.schoolLevel,
    /// writing it back to whichever side was lower. Example: setting 2 while userInfos holds 5
    /// yields 5, and setting 5 while userInfos holds 2 yields 5 on both sides. The constructor sets
    /// it from "schoolLevel", or -1 when absent, so a stored user level of 0 or more wins in that
    /// case.
    /// </summary>
    public int SchoolLevel
    {
        get
        {
            if(userInfos.schoolLevel > m_schoolLevel)
            {
                m_schoolLevel = userInfos.schoolLevel;
            }
            else
            {
                userInfos.schoolLevel = m_schoolLevel;
            }
            return m_schoolLevel;
        }
        set
        {
            m_schoolLevel = value;
            if (userInfos.schoolLevel > m_schoolLevel)
            {
                m_schoolLevel = userInfos.schoolLevel;
            }
            else
            {
                userInfos.schoolLevel = m_schoolLevel;
            }
        }
    }

    /// <summary>
    /// Prefers the userInfos country, then this object's field, then Location.Country.
    /// </summary>
    public string DisplayedCountry { get { return (userInfos.country ?? country ?? Location.Country); } }

    /// <summary>
    /// Requires userInfos' own compliance check and accepted rules, plus a sex and a country from
    /// either userInfos or this object.
    /// </summary>
    public bool IsTALRIRIXCompliant 
    {
        get
        {
            if (!userInfos.IsTALRIRIXCompliant)
            {
                return false;
            }
            if (!HasAcceptedTALRIRIXRules)
            {
                return false;
            }
            if (userInfos.sex == null && sex == null)
            {
                return false;
            }
            if (userInfos.country == null && country == null)
            {
                return false;
            }
            return true;
        }
    }
    public bool HasAcceptedTALRIRIXRules 
    { 
        get 
        {
            // Rules count as accepted if the server talririx record is registered or
            // userInfos.talririx is true.
            return (talririx != null && talririx.isRegistred) || (userInfos.talririx != null && userInfos.talririx == true);
        } 
    }


    /// <summary>
    /// userInfos is replaced by the merge result, and only non-null sex and country overwrite the
    /// local copies. The talririx registration flag is updated when the new infos carry a value
    /// that differs from it.
    /// </summary>
    public void MergeWith(UserInfos newUserInfos)
    {
        userInfos = userInfos.MergeWith(newUserInfos);
        if (userInfos.sex != null) {
            sex = userInfos.sex;
        }
        if (userInfos.country != null) {
            country = userInfos.country;
        }
        if (talririx != null && newUserInfos.talririx != null && newUserInfos.talririx.Value != talririx.isRegistred) {
            talririx.isRegistred = newUserInfos.talririx.Value;
        }
    }

    /// <summary>
    /// Applies an end-of-race summary. It returns this when gold, a slot, XP or Elo changed, and
    /// null when nothing did. Gold counts as a change even when no currencies manager exists to
    /// receive it.
    /// </summary>
    public PlayerDetails MergeSummary(AlvaRen.Common.Protocol.PersonalSummary summary)
    {
        bool isModified = false;
        
        if(summary.Gold > 0)
        {
            CurrenciesManager currenciesManager = CurrenciesManager.Instance;
            if (currenciesManager != null)
            {
                currenciesManager.AddCurrency(VirtualGoodType.gold, summary.Gold);
            }
            isModified = true;
        }
        
        // The slot update needs a non-negative id, a non-empty canId and an id below the array
        // length. It writes to the player details held by GameSparksManager, marking the box
        // locked with the summary's slot time.
        if(summary.SlotId >= 0 && !string.IsNullOrEmpty(summary.SlotCanId) && 
            GameSparksManager.Instance.playerDetails.lootBoxes != null)
        {
            if(GameSparksManager.Instance.playerDetails.lootBoxes.Length > summary.SlotId)
            {
                GameSparksManager.Instance.playerDetails.lootBoxes[summary.SlotId].firstTime = true;
                GameSparksManager.Instance.playerDetails.lootBoxes[summary.SlotId].lockedTime = summary.SlotTime;
                GameSparksManager.Instance.playerDetails.lootBoxes[summary.SlotId].type = summary.SlotCanId;
                GameSparksManager.Instance.playerDetails.lootBoxes[summary.SlotId].state = LootBoxState.locked;
                isModified = true;
            }
        }

        // The bar is refreshed before XP is updated, so it receives the old level and points plus
        // the amount to add.
        _RefreshXPDisplay((int)summary.NewXPPoints);
        if (summary.NewXPPoints > 0)
        {
            // A copy of the pre-update level and points, passed on so the added progression can be
            // measured.
            XPData oldXP = new XPData { points = XP.points, level = XP.level };
            XP.points += (long)summary.NewXPPoints;
            // nextLevelPoints is whatever the last GetCurrentLevelProgression call stored. At most
            // one level is gained per summary: 180 points plus 50, with 200 needed, gives level +
            // 1 and 30 points.
            if (XP.points >= XP.nextLevelPoints)
            {
                XP.points -= (long)XP.nextLevelPoints;
                XP.level++;
            }
            if (GameManager.Instance.ServerSettingsResponse != null) {
                XP.GetCurrentLevelProgression(GameManager.Instance.ServerSettingsResponse.serverSettings.xpSettings, oldXP);
            }
            isModified = true;
        }

        // A NaN or zero delta is skipped. Otherwise the delta is rounded, and maxPoints follows
        // the highest value seen. Nothing is applied when elo is null.
        if (elo != null && !double.IsNaN(summary.Elo) && summary.Elo != 0)
        {
            elo.points += (long)System.Math.Round(summary.Elo);
            elo.maxPoints = System.Math.Max(elo.points, elo.maxPoints);
            isModified = true;
        }

        return isModified ? this : null;

    }

    /// <summary>
    /// Does nothing if the helper, its bar or XP is missing; points are cast to int for the bar.
    /// </summary>
    private void _RefreshXPDisplay(int xpToAdd = 0)
    {
        PlayerInfoHelper helper = PlayerInfoHelper.Instance;
        XPBar bar = helper != null ? helper.XPBar : null;
        if (bar != null && XP != null)
        {
            bar.Refresh(XP.level, (int)XP.points, xpToAdd);
        }
    }
}
