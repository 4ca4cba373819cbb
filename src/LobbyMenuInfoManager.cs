/*
 * Builds the lobby's three race displayers and hands out the race-info UI references.
 * GetInfoPrefabLink copies five buttons into statics and instantiates the real, virtual and match
 * displayers under rootPosForDisplayer. It wires those buttons into each displayer, stores the
 * displayers in statics, hides them and returns an InfoPrefabLink of the serialized references.
 * SetAndGetPublicEventDisplayer later picks one displayer and records it as public.
 * OnRaceSubscreenClosePressed forwards the close to the LobbyMenuScreen given to SetSignalReceiver
 * and then hides that public displayer. Because all of this is static, GetInfoPrefabLink must run
 * first, and its latest caller supplies every instance.
 */
using System.Collections.Generic;

public class LobbyMenuInfoManager : UnityEngine.MonoBehaviour
{
	public LobbyMenuInfoManager()
	{
	}

	/// <summary>
	/// Returns null until GetInfoPrefabLink has run.
	/// </summary>
	public static LobbyMenuRace GetPublicEventDisplayer()
	{
		return LobbyMenuInfoManager.publicEventDisplayer;
	}

	/// <summary>
	/// TALRIRIX takes precedence over match. Whatever is chosen also becomes the public displayer,
	/// which later calls return and the close handler hides.
	/// </summary>
	public static LobbyMenuRace SetAndGetPublicEventDisplayer(bool hasTALRIRIX, bool isMatch)
	{
		// With both flags true the real displayer is chosen. Before GetInfoPrefabLink has run,
		// every branch returns and stores null.
		if (hasTALRIRIX)
		{
			LobbyMenuInfoManager.publicEventDisplayer = LobbyMenuInfoManager.eventDisplayerReal;
			return LobbyMenuInfoManager.eventDisplayerReal;
		}
		if (isMatch)
		{
			LobbyMenuInfoManager.publicEventDisplayer = LobbyMenuInfoManager.eventDisplayerMatch;
			return LobbyMenuInfoManager.eventDisplayerMatch;
		}
		LobbyMenuInfoManager.publicEventDisplayer = LobbyMenuInfoManager.eventDisplayerVirtual;
		return LobbyMenuInfoManager.eventDisplayerVirtual;
	}

	public LobbyMenuInfoManager.InfoPrefabLink GetInfoPrefabLink()
	{
		// The buttons are copied to the statics first because the GetLinkButton calls below read
		// the statics, not these fields.
		LobbyMenuInfoManager.static_cameraButton = this.cameraButton;
		LobbyMenuInfoManager.static_infoButton = this.infoButton;
		LobbyMenuInfoManager.static_myHistoryButton = this.myHistoryButton;
		LobbyMenuInfoManager.static_playButton = this.playButton;
		LobbyMenuInfoManager.static_podiumButton = this.podiumButton;
		// Each displayer is parented without keeping its world position and then zeroed, so all
		// three overlap at the root's origin.
		LobbyMenuRace lobbyMenuRace = UnityEngine.Object.Instantiate<LobbyMenuRace>(this.m_prefabForDisplayerReal, this.rootPosForDisplayer.transform, false);
		lobbyMenuRace.GetComponent<UnityEngine.RectTransform>().localPosition = UnityEngine.Vector3.zero;
		lobbyMenuRace.HasCornerIconPlay = false;
		lobbyMenuRace.SetCornerIconPlay = null;
		this.GetLinkButton(lobbyMenuRace);
		// The real displayer starts out as the public one, so GetPublicEventDisplayer returns it
		// before any selection is made.
		LobbyMenuInfoManager.publicEventDisplayer = lobbyMenuRace;
		LobbyMenuInfoManager.eventDisplayerReal = lobbyMenuRace;
		lobbyMenuRace.gameObject.SetActive(false);
		// Each call creates a new set and repoints the statics at it. Earlier instances are not
		// destroyed here.
		lobbyMenuRace = UnityEngine.Object.Instantiate<LobbyMenuRace>(this.m_prefabForDisplayerVirtual, this.rootPosForDisplayer.transform, false);
		lobbyMenuRace.GetComponent<UnityEngine.RectTransform>().localPosition = UnityEngine.Vector3.zero;
		lobbyMenuRace.HasCornerIconPlay = false;
		lobbyMenuRace.SetCornerIconPlay = null;
		this.GetLinkButton(lobbyMenuRace);
		LobbyMenuInfoManager.eventDisplayerVirtual = lobbyMenuRace;
		lobbyMenuRace.gameObject.SetActive(false);
		lobbyMenuRace = UnityEngine.Object.Instantiate<LobbyMenuRace>(this.m_prefabForDisplayerMatch, this.rootPosForDisplayer.transform, false);
		lobbyMenuRace.GetComponent<UnityEngine.RectTransform>().localPosition = UnityEngine.Vector3.zero;
		lobbyMenuRace.HasCornerIconPlay = false;
		lobbyMenuRace.SetCornerIconPlay = null;
		this.GetLinkButton(lobbyMenuRace);
		LobbyMenuInfoManager.eventDisplayerMatch = lobbyMenuRace;
		lobbyMenuRace.gameObject.SetActive(false);
		// Every field of the link except raceInfoRaceBox is filled from the same-named serialized
		// field, so both hold references to the same objects.
		return new LobbyMenuInfoManager.InfoPrefabLink
		{
			raceInfoScreen = this.raceInfoScreen,
			raceInfoScreenSubpage01 = this.raceInfoScreenSubpage01,
			raceInfoScreenSubpage02 = this.raceInfoScreenSubpage02,
			raceInfoScreenSubpage03 = this.raceInfoScreenSubpage03,
			raceInfoRaceNameText = this.raceInfoRaceNameText,
			raceInfoRaceTypeText = this.raceInfoRaceTypeText,
			raceInfoPlaceNameText = this.raceInfoPlaceNameText,
			raceInfoBoatNameText = this.raceInfoBoatNameText,
			raceInfoCourseNameText = this.raceInfoCourseNameText,
			raceInfoCategoryNameText = this.raceInfoCategoryNameText,
			raceInfoMinRaces = this.raceInfoMinRaces,
			raceNbQualified = this.raceNbQualified,
			raceInfoCourseImage = this.raceInfoCourseImage,
			raceInfoBoatImage = this.raceInfoBoatImage,
			raceInfoBannerImage = this.raceInfoBannerImage,
			raceInfoFlagImage = this.raceInfoFlagImage,
			raceInfoSmallImage = this.raceInfoSmallImage,
			raceInfoWideImage = this.raceInfoWideImage,
			raceInfoCountryName = this.raceInfoCountryName,
			vsrRoot = this.vsrRoot,
			raceInfoVsrRatingText = this.raceInfoVsrRatingText,
			raceInfo1stPlaceScoresText = this.raceInfo1stPlaceScoresText,
			raceInfoVsrRatingImage = this.raceInfoVsrRatingImage,
			vsrLogoRoot = this.vsrLogoRoot,
			raceInfoTextRoot = this.raceInfoTextRoot,
			priceButton = this.priceButton,
			priceButtonText = this.priceButtonText,
			spectatorScreen = this.spectatorScreen,
			raceInfoScreenRaceAssist = this.raceInfoScreenRaceAssist,
			m_validateTALRIRIX_Screen = this.m_validateTALRIRIX_Screen,
			m_rankingScreen = this.m_rankingScreen,
			m_persoRankingScreen = this.m_persoRankingScreen
		};
	}

	public void GetLinkButton(LobbyMenuRace toSetComponent)
	{
		// Uses the static buttons from the last GetInfoPrefabLink call rather than this instance's
		// fields. Before any such call, all five are assigned null.
		toSetComponent.CameraButton = LobbyMenuInfoManager.static_cameraButton;
		toSetComponent.InfoButton = LobbyMenuInfoManager.static_infoButton;
		toSetComponent.MyHistoryButton = LobbyMenuInfoManager.static_myHistoryButton;
		toSetComponent.PlayButton = LobbyMenuInfoManager.static_playButton;
		toSetComponent.PodiumButton = LobbyMenuInfoManager.static_podiumButton;
	}

	public void SetSignalReceiver(LobbyMenuScreen value)
	{
		// Must be called before OpenInfoRaceRankingPopup, which reads the rules text from this
		// screen. The close handler skips forwarding while this is unset.
		this.lobbyMenuScreenToSignal = value;
	}

	private void Start()
	{
	}

	public void OnRaceSubscreenClosePressed(UnityEngine.GameObject subscreen)
	{
		// Unity's object truth test also treats a destroyed screen or displayer as absent.
		if (this.lobbyMenuScreenToSignal)
		{
			this.lobbyMenuScreenToSignal.OnRaceSubscreenClosePressed(subscreen);
		}
		if (LobbyMenuInfoManager.publicEventDisplayer)
		{
			LobbyMenuInfoManager.publicEventDisplayer.gameObject.SetActive(false);
		}
	}

	public void OpenInfoRaceRankingPopup()
	{
		// A second request while the bubble is open is ignored and leaves it open, unlike the
		// toggling in ShowBubble.
		if (this.m_rankingInfoBubble.IsShowing)
		{
			return;
		}
		// The header text comes from TranslationManager and the body from the signal receiver's
		// rankingRulesText.
		this.m_rankingInfoBubble.Show(Singleton<TranslationManager>.Instance.Get("lobby_info_explanation_header", string.Empty, string.Empty), this.lobbyMenuScreenToSignal.rankingRulesText, null, null, null);
	}

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject raceInfoScreen;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject raceInfoScreenSubpage01;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject raceInfoScreenSubpage02;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject raceInfoScreenSubpage03;

	[UnityEngine.SerializeField]
	private List<TMPro.TextMeshProUGUI> raceInfoRaceNameText;

	[UnityEngine.SerializeField]
	private List<TMPro.TextMeshProUGUI> raceInfoRaceTypeText;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfoPlaceNameText;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfoBoatNameText;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfoCourseNameText;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfoCategoryNameText;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfoMinRaces;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceNbQualified;

	[UnityEngine.SerializeField]
	private NetworkImage raceInfoCourseImage;

	[UnityEngine.SerializeField]
	private NetworkImage raceInfoBoatImage;

	[UnityEngine.SerializeField]
	private NetworkImage raceInfoBannerImage;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image raceInfoFlagImage;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image raceInfoSmallImage;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image raceInfoWideImage;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfoCountryName;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject vsrRoot;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfoVsrRatingText;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI raceInfo1stPlaceScoresText;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image raceInfoVsrRatingImage;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject vsrLogoRoot;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject raceInfoTextRoot;

	[UnityEngine.Header("PriceButton")]
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject priceButton;

	[UnityEngine.SerializeField]
	private TMPro.TextMeshProUGUI priceButtonText;

	[UnityEngine.Header("Spectator")]
	[UnityEngine.SerializeField]
	private LobbyMenuSpectator spectatorScreen;

	[UnityEngine.Header("Ranking")]
	[UnityEngine.SerializeField]
	private LobbyMenuRanking m_rankingScreen;

	[UnityEngine.SerializeField]
	private LobbyMenuRanking m_persoRankingScreen;

	[UnityEngine.SerializeField]
	private Bubble m_rankingInfoBubble;

	[UnityEngine.Header("RaceAssist")]
	[UnityEngine.SerializeField]
	private LobbyRaceAssistances raceInfoScreenRaceAssist;

	[UnityEngine.Header("TALRIRIXValidate")]
	[UnityEngine.SerializeField]
	private LobbyValidateTALRIRIX m_validateTALRIRIX_Screen;

	/// <summary>
	/// Each of these prefabs is instantiated once per GetInfoPrefabLink call and needs a
	/// RectTransform, whose local position is zeroed.
	/// </summary>
	[UnityEngine.Header("Data for Setup")]
	[UnityEngine.SerializeField]
	private LobbyMenuRace m_prefabForDisplayerReal;

	[UnityEngine.SerializeField]
	private LobbyMenuRace m_prefabForDisplayerVirtual;

	[UnityEngine.SerializeField]
	private LobbyMenuRace m_prefabForDisplayerMatch;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject rootPosForDisplayer;

	/// <summary>
	/// These five buttons are shared by all three displayers through the static copies below.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button playButton;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button podiumButton;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button myHistoryButton;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button cameraButton;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Button infoButton;

	/// <summary>
	/// These statics are shared by every instance, set only by GetInfoPrefabLink, and hold the most
	/// recently created displayers.
	/// </summary>
	private static LobbyMenuRace eventDisplayerReal;

	private static LobbyMenuRace eventDisplayerVirtual;

	private static LobbyMenuRace eventDisplayerMatch;

	/// <summary>
	/// Copies of the serialized buttons, made by GetInfoPrefabLink, so that GetLinkButton works on
	/// any instance.
	/// </summary>
	private static UnityEngine.UI.Button static_playButton;

	private static UnityEngine.UI.Button static_podiumButton;

	private static UnityEngine.UI.Button static_myHistoryButton;

	private static UnityEngine.UI.Button static_cameraButton;

	private static UnityEngine.UI.Button static_infoButton;

	private LobbyMenuScreen lobbyMenuScreenToSignal;

	/// <summary>
	/// Holds whichever displayer GetInfoPrefabLink or SetAndGetPublicEventDisplayer chose last, and
	/// OnRaceSubscreenClosePressed hides it.
	/// </summary>
	private static LobbyMenuRace publicEventDisplayer = null;

	/// <summary>
	/// A plain bundle returned by GetInfoPrefabLink. Its fields point at the manager's own
	/// serialized objects.
	/// </summary>
	public class InfoPrefabLink
	{
		public InfoPrefabLink()
		{
		}

		/// <summary>
		/// GetInfoPrefabLink never assigns this field, so it stays null in the links that method
		/// returns.
		/// </summary>
		public LobbyMenuRace raceInfoRaceBox;

		public UnityEngine.GameObject raceInfoScreen;

		public UnityEngine.GameObject raceInfoScreenSubpage01;

		public UnityEngine.GameObject raceInfoScreenSubpage02;

		public UnityEngine.GameObject raceInfoScreenSubpage03;

		public List<TMPro.TextMeshProUGUI> raceInfoRaceNameText;

		public List<TMPro.TextMeshProUGUI> raceInfoRaceTypeText;

		public TMPro.TextMeshProUGUI raceInfoPlaceNameText;

		public TMPro.TextMeshProUGUI raceInfoBoatNameText;

		public TMPro.TextMeshProUGUI raceInfoCourseNameText;

		public TMPro.TextMeshProUGUI raceInfoCategoryNameText;

		public TMPro.TextMeshProUGUI raceInfoMinRaces;

		public TMPro.TextMeshProUGUI raceNbQualified;

		public NetworkImage raceInfoCourseImage;

		public NetworkImage raceInfoBoatImage;

		public NetworkImage raceInfoBannerImage;

		public UnityEngine.UI.Image raceInfoFlagImage;

		public UnityEngine.UI.Image raceInfoSmallImage;

		public UnityEngine.UI.Image raceInfoWideImage;

		public TMPro.TextMeshProUGUI raceInfoCountryName;

		public UnityEngine.GameObject vsrRoot;

		public TMPro.TextMeshProUGUI raceInfoVsrRatingText;

		public TMPro.TextMeshProUGUI raceInfo1stPlaceScoresText;

		public UnityEngine.UI.Image raceInfoVsrRatingImage;

		public UnityEngine.GameObject vsrLogoRoot;

		public UnityEngine.GameObject raceInfoTextRoot;

		public UnityEngine.GameObject priceButton;

		public TMPro.TextMeshProUGUI priceButtonText;

		public LobbyMenuSpectator spectatorScreen;

		public LobbyRaceAssistances raceInfoScreenRaceAssist;

		public LobbyValidateTALRIRIX m_validateTALRIRIX_Screen;

		public LobbyMenuRanking m_rankingScreen;

		public LobbyMenuRanking m_persoRankingScreen;
	}
}
