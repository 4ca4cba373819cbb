// The Gameplay scene (races, spectating and the sailing school): the gameplay manager with its buoy and
// start-line prefabs, the cameras, the input objects and the race HUD, with their references.
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public static partial class Scenes
{
	/// <summary>
	/// Kept across builds, so repeated BuildGameplay calls reuse the same prefab assets.
	/// </summary>
	static Buoy s_buoyPrefab, s_comityBuoyPrefab;
	static StartLine s_startLinePrefab;
	static GameObject s_offscreenMarkerPrefab;
	static ParticleSystem s_windShadowParticlesPrefab;
	static PlaceEntry s_placeEntryPrefab;

	public static void BuildGameplay()
	{
		// UI pointer events, including those sent by PressTutorialButton through
		// EventSystem.current, need an EventSystem in the scene.
		new GameObject("EventSystem", typeof(EventSystem));

		var radar = new GameObject("RadarCamera", typeof(Camera), typeof(MiniMapRadarCamera));
		radar.GetComponent<Camera>().orthographic = true;
		radar.GetComponent<Camera>().orthographicSize = 200f;
		// The orthographic radar looks straight down: 90 degrees about x.
		radar.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

		var intro = Blank<IntroductionCamera>("IntroductionCamera");
		intro.gameObject.SetActive(true);

		if (!s_buoyPrefab) s_buoyPrefab = BuoyPrefab("Buoy");
		if (!s_comityBuoyPrefab) s_comityBuoyPrefab = BuoyPrefab("ComityBuoy");
		if (!s_startLinePrefab) s_startLinePrefab = Prefab<StartLine>("StartLine");
		if (!s_offscreenMarkerPrefab) s_offscreenMarkerPrefab = EngineLoop.NewPrefab("BuoyOffscreenMarker");
		// Created inactive so its references are set before Awake runs; Awake runs when the object
		// is first activated.
		var windsock = Inactive<Windsock>("Windsock");
		Set(windsock, "introCamera", intro);
		Wire(windsock, 0);
		Paint(windsock);
		// Slope 1 from (0, 0) to (100, 100), so the output equals the input over 0 to 100.
		Set(windsock.GetComponent<SmoothFollow>(), "speedDistanceCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(100f, 100f, 1f, 1f)));

		var shadows = new WindShadowHelper();
		Set(shadows, "gridMaterial", Resources.Load<Material>("WindShadowGrid"));
		// Both curves are the identity over 0 to 1.
		Set(shadows, "alphaSmoothingCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)));
		Set(shadows, "WindShadowParticlesRateCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)));
		if (!s_windShadowParticlesPrefab) s_windShadowParticlesPrefab = Prefab<ParticleSystem>("WindShadowParticles");
		Set(shadows, "BoatWindShadowParticle", s_windShadowParticlesPrefab);
		Set(Blank<WindManager>("WindManager"), "windShadowHelper", shadows);

		Blank<SpectatorManager>("SpectatorManager");

		var gameplay = Inactive<GameplayManager>("GameplayManager");
		Set(gameplay, "m_introductionCamera", intro);
		Set(gameplay, "miniMapRadarCamera", radar.GetComponent<MiniMapRadarCamera>());
		Set(gameplay, "buoyPrefab", s_buoyPrefab);
		Set(gameplay, "comityBuoyPrefab", s_comityBuoyPrefab);
		Set(gameplay, "startLinePrefab", s_startLinePrefab);
		Set(gameplay, "buoyOffscreenMarker", s_offscreenMarkerPrefab);
		// AutoInit sets m_isAutoInit and only then activates, so Awake sees every reference set
		// above.
		AutoInit(gameplay);

		var camera = new GameObject("Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		// Kept inactive while the controller and virtual cameras are configured, and activated
		// once everything is set.
		camera.SetActive(false);
		var cameraController = camera.AddComponent<PlayerCameraController>();
		// the free-look cameras have no input axis: the player's drags turn them (PlayerCameraController.OnDrag)
		CinemachineFreeLook FreeLook(string name) { var freeLook = Ui(name, camera.transform).AddComponent<CinemachineFreeLook>(); freeLook.m_XAxis.m_InputAxisName = ""; return freeLook; }
		Set(cameraController, "playerCameras", new CinemachineVirtualCameraBase[] { FreeLook("FreeLook"), Ui("TopDown", camera.transform).AddComponent<CinemachineVirtualCamera>() });
		Set(cameraController, "spectatorCameras", new CinemachineVirtualCameraBase[] { FreeLook("SpectatorFreeLook") });
		Set(cameraController, "introCamera", intro);
		Set(cameraController, "playersGroup", Ui("PlayersGroup", camera.transform).AddComponent<CinemachineTargetGroup>());
		Set(cameraController, "m_isAutoInit", true);
		camera.SetActive(true);

		AutoInit(Blank<InputsManager>("InputsManager"));
		AutoInit(Blank<VMG>("VMG"));
		AutoInit(Blank<AmbianceManager>("AmbianceManager"));

		var input = Blank<OnScreenInput>("OnScreenInput");
		Set(input, "m_uiCamera", null);
		// Each zone is a third of the screen wide and full height. On a 1920-pixel screen the
		// centres are 320 and 1600, so the zones cover 0 to 640 and 1280 to 1920, and the middle
		// third has no zone.
		Zone(input, "m_leftZone", new Vector2(Screen.width / 6f, Screen.height / 2f));
		Zone(input, "m_rightZone", new Vector2(Screen.width * 5f / 6f, Screen.height / 2f));
		input.gameObject.SetActive(true);

		var hud = Ui("HUD", null, typeof(Canvas));
		Blank<PenaltiesPanelMaster>("PenaltiesPanelMaster", hud.transform).gameObject.SetActive(true);
		Blank<PriorityInfo>("PriorityInfo", hud.transform).gameObject.SetActive(true);
		Blank<ElapsedTimePanel>("ElapsedTimePanel", hud.transform).gameObject.SetActive(true);
		// The summary stays inactive until its popup is wired.
		var summary = Inactive<RaceSummaryUI>("RaceSummaryUI", hud.transform);
		var popup = Inactive<RaceSummaryPopup>("RaceSummaryPopup", summary.transform);
		if (!s_placeEntryPrefab) s_placeEntryPrefab = Prefab<PlaceEntry>("PlaceEntry");
		Set(popup, "classificationLinePrefab", s_placeEntryPrefab);
		var lines = Ui("rootForClassificationLines", popup.transform);
		Ui("Title", lines.transform);
		Set(popup, "rootForClassificationLines", lines.transform);
		Wire(popup, 1);
		// These Find calls come after Wire. If a named child is missing, Find returns null and
		// AddComponent throws.
		foreach (var text in new[] { "averageUp", "averageDown" })
			popup.transform.Find(text).gameObject.AddComponent<TextMeshProUGUI>();
		// The true argument includes inactive children; the popup is still inactive here.
		var pages = popup.GetComponentInChildren<WindowsScrollController>(true);
		var circle = pages.transform.Find("circle").gameObject.AddComponent<CircleSelector>();
		Set(circle, "scrollContainer", pages);
		Wire(circle, 2);
		var windows = new System.Collections.Generic.List<RectTransform>();
		foreach (var window in new[] { "RankingWindow", "StatsWindow", "RewardWindow" })
			windows.Add((RectTransform)Ui(window, popup.transform).transform);
		// All four lists share one List instance holding the same three windows.
		foreach (var list in new[] { "windowsListSolo", "windowsListMulti", "windowsListMultiPrivate", "windowsListSpec" })
			Set(pages, list, windows);
		foreach (var button in popup.GetComponentsInChildren<UnityEngine.UI.Button>(true))
			if (button.image == null) button.image = button.GetComponent<UnityEngine.UI.Image>() ?? button.gameObject.AddComponent<UnityEngine.UI.Image>();
		Set(summary, "raceSummaryPopup", popup);
		summary.gameObject.SetActive(true);

		// The tutorial objects are added only if a tutorial is running when the scene is built.
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning) BuildTutorial();
	}

	static Buoy BuoyPrefab(string name)
	{
		var buoy = Prefab<Buoy>(name);
		foreach (var icon in new[] { "minimapIconActive", "minimapIconInactive", "minimapIconInactiveNoRotation" })
			buoy.transform.Find(icon).gameObject.AddComponent<MiniMapCameraObject>();
		foreach (var mesh in new[] { "arrows", "darkCircle", "m_laylinePrefab" })
			buoy.transform.Find(mesh).gameObject.AddComponent<MeshRenderer>();
		// The collider box is 2 by 4 by 2, taller than it is wide.
		buoy.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 4f, 2f);
		Paint(buoy);
		return buoy;
	}

	/// <summary>An inactive scene object carrying T, its references left to the caller.</summary>
	static T Inactive<T>(string name, Transform parent = null) where T : Component
	{
		var go = Ui(name, parent);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static void AutoInit(Component singleton)
	{
		Set(singleton, "m_isAutoInit", true);
		singleton.gameObject.SetActive(true);
	}

	static void Zone(OnScreenInput input, string field, Vector2 center)
	{
		var zone = (RectTransform)Ui(field, input.transform).transform;
		zone.position = center;
		zone.sizeDelta = new Vector2(Screen.width / 3f, Screen.height);
		Set(input, field, zone);
	}

	/// <summary>A prefab asset carrying T, its references blank objects below it, its renderers with a blank material.</summary>
	static T Prefab<T>(string name) where T : Component
	{
		var component = EngineLoop.NewPrefab(name).AddComponent<T>();
		Wire(component, 0);
		Paint(component);
		return component;
	}

	/// <summary>Gives the renderers below a component that have none a blank material, as the art does.</summary>
	static void Paint(Component component)
	{
		foreach (var renderer in component.GetComponentsInChildren<Renderer>(true))
			if (renderer.sharedMaterial == null) renderer.sharedMaterial = Resources.Load<Material>(renderer.name);
	}
}
