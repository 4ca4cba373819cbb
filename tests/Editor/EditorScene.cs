/*
 * Builds the race editor's objects in code and opens them through the real scene loading path, so
 * tests drive the editor as a player would. Open boots to the lobby, registers Build as the
 * builder for the editor scene, loads it and waits until Build has published the new instance
 * through Current and the blocker has gone. Build sets every component's private fields through
 * Scenes.Set on inactive roots, activates the roots, and hands widgets back through the public
 * fields. The static Press, Release, Enter and Exit helpers and Screen let tests act on those
 * widgets.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using RaceEditor;
using TMPro;
using Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tests.Editor
{
	/// <summary>
	/// The RaceEditor scene as the scene file holds it (the file is not in this build): the top-down editor
	/// camera, the world canvas with the basin, the course objects, the start point and the inactive
	/// buoy, gate, start line and leg line templates, the tool panel with the add buttons, the fields, the
	/// popups and the wind simulator. The game boots to the lobby (school marked done, as the game records
	/// it) and loads the scene through SceneController, as the editor's open button does.
	/// </summary>
	public sealed class EditorScene
	{
		/// <summary>
		/// These are the widgets Build hands to tests, filled in as it wires them. Tests click,
		/// type into and read these instead of searching the hierarchy.
		/// </summary>
		public Camera Camera;
		public RaceEditorDataManager Data;
		public SpriteSwapButton AddBuoy, AddGate, AddStartLine, AddStartPoint;
		public TextMeshProUGUI LengthLabel, LogLabel;
		public GameObject PopupLog;
		public Button Validate;
		public SpriteSwapButton Export, LoadButton, TestButton, WindButton;
		public TMP_InputField Id, Desc, Coefficient, Randomness, BuoysRadius, BasinSize;
		public Dropdown Pictures;
		public SpriteSwapButton PopupLoadButton, PopupTestButton;
		public Button SaveButton, CopyButton;
		public GameObject LogCopy, LogSave;
		public TextMeshProUGUI LogError;
		public RaceEditorPopupWind PopupWind;
		public SpriteSwapButton PopupWindLoadButton;
		public RaceEditorPopupWindEdition WindEdition;
		public Button ApplyButton, ExportWindButton;
		public TMP_InputField WindName, ExportText;
		public Slider AmpTws, AmpDTws, MeanPeriodMin;
		public RaceEditorPopupWindTime WindTime;
		public Slider Timeline;
		public Button TimeUp;
		public TextMeshProUGUI TimeMultiplierText, TimelineLabel;
		public WindSimulator WindSim;
		public WindSimulator.WindProbe Probe;

		/// <summary>
		/// Build sets this as its first step. Open clears it before loading, so a non-null value
		/// means this loading built the scene.
		/// </summary>
		public static EditorScene Current;

		/// <summary>Boots to the lobby with the sailing school marked done, then opens the editor.</summary>
		public static GameRun Open(out EditorScene scene, string webRoot = null)
		{
			var run = GameRun.Start();
			// a new session: no course is kept from an earlier opening of the editor
			RaceEditorDataManager.LastValidJsonData = null;
			PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
			// Overrides the engine's web root only when a test supplies one.
			if (webRoot != null) EngineSettings.WebRoot = webRoot;
			// Must be registered before LoadRaceEditorScene below, so that the scene load calls
			// Build.
			EngineSettings.SceneBuilders[SceneController.RaceEditor] = Build;
			// Taps the guest button whenever it shows and nobody is signed in, polling for up to
			// 60 s until the lobby reports loaded.
			bool ok = run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
			}, 60f);
			if (!ok) throw new TimeoutException("The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			Current = null;
			Singleton<GameManager>.Instance.SceneController.LoadRaceEditorScene();
			// Build sets Blocker after it creates the data manager, and the && order keeps Blocker
			// unread until Current.Data exists. The editor counts as open once the blocker is
			// inactive.
			if (!run.Until(() => Current != null && Current.Data != null && !Blocker.activeSelf, 30f))
				throw new TimeoutException("The editor did not open:\n" + string.Join("\n", run.Exceptions));
			scene = Current;
			return run;
		}

		/// <summary>
		/// The data manager's blocker object. It is kept static so Open can watch it after Build
		/// returns.
		/// </summary>
		static GameObject Blocker;

		/// <summary>
		/// Each root (camera, world canvas, UI canvas, wind simulator) is created inactive and
		/// activated only once its fields are set. Unity does not wake components on an inactive
		/// object, so their Awake and OnEnable see the wired scene.
		/// </summary>
		static void Build()
		{
			// Current is set first, and its fields are filled as each part is wired.
			var s = Current = new EditorScene();
			// Pointer builds its events on EventSystem.current, which needs this object to exist.
			new GameObject("EventSystem", typeof(EventSystem));

			var camGo = new GameObject("EditorCamera");
			camGo.SetActive(false);
			// Camera.main finds the camera by this tag.
			camGo.tag = "MainCamera";
			s.Camera = camGo.AddComponent<Camera>();
			var editorCamera = camGo.AddComponent<RaceEditorCamera>();
			Scenes.Set(editorCamera, "m_isAutoInit", true);
			camGo.SetActive(true);

			// world canvas lying on the water: canvas units are metres, local (x, y) is world (x, z)
			var world = Ui("World", null, typeof(Canvas));
			world.SetActive(false);
			world.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			world.GetComponent<Canvas>().worldCamera = s.Camera;
			var lines = Ui("Lines", world.transform).GetComponent<RectTransform>();
			var objects = Ui("Objects", world.transform).GetComponent<RectTransform>();
			var templates = Ui("Templates", world.transform);
			// The templates are built inactive. The leg line template is made first because each
			// handle template's in and out points hold it as their line prefab.
			var legLine = LegLineTemplate(templates.transform);
			var buoy = HandleTemplate<RuntimeHandle>("BuoySimple", templates.transform, s.Camera, lines, legLine);
			var gate = HandleTemplate<RuntimeHandleWithRotation>("BuoysGate", templates.transform, s.Camera, lines, legLine);
			var startLine = HandleTemplate<RuntimeHandleWithRotation>("StartLine", templates.transform, s.Camera, lines, legLine);
			// The start line template gets the start line tag that AddButtons defines.
			startLine.tag = AddButtons.TagStartLine;
			// Only the start line template gets m_startWorldSize set, to 100; the buoy and gate
			// keep their default.
			Scenes.Set(startLine.GetComponent<RuntimeHandleWithRotation>(), "m_startWorldSize", 100f);

			var ui = Ui("Ui", null, typeof(Canvas));
			ui.SetActive(false);

			var basin = Ui("Basin", world.transform).AddComponent<RaceEditorBasinOutline>();
			// A basin size of 1000, the same size that CourseTests.W counts course y from.
			s.BasinSize = Field("BasinSize", ui.transform, "1000");
			Scenes.Set(basin, "m_camera", s.Camera);
			Scenes.Set(basin, "m_inputFieldSizes", new[] { s.BasinSize });
			Scenes.Set(basin, "m_isAutoInit", true);

			// The start point is a single inactive object handed to AddButtons. The buoy, gate and
			// start line are instead templates.
			var startPoint = Ui("StartPoint", world.transform);
			startPoint.SetActive(false);
			var sp = startPoint.AddComponent<RaceEditorStartPoint>();
			var spRotation = Ui("Rotation", startPoint.transform);
			Scenes.Set(sp, "m_iconHandle", ScaleButton("Icon", startPoint.transform));
			Scenes.Set(sp, "m_XHandle", ScaleButton("XHandle", startPoint.transform));
			Scenes.Set(sp, "m_ZHandle", ScaleButton("ZHandle", startPoint.transform));
			Scenes.Set(sp, "m_rotationHandle", ScaleButton("RotationHandle", spRotation.transform));
			Scenes.Set(sp, "m_rotationContainer", spRotation.GetComponent<RectTransform>());
			Scenes.Set(sp, "m_camera", s.Camera);
			Scenes.Set(sp, "m_distanceLineTransform", Ui("DistanceLine", world.transform).GetComponent<RectTransform>());
			Scenes.Set(sp, "m_distanceLabel", Label("Distance", startPoint.transform, "-"));
			Scenes.Set(sp, "m_isAutoInit", true);

			// tool panel
			var add = Ui("AddButtons", ui.transform).AddComponent<AddButtons>();
			// Each assignment stores the button both in the AddButtons field and in the public
			// field that tests click.
			Scenes.Set(add, "m_btnAddSimpleBuoy", s.AddBuoy = SwapButton("AddBuoy", add.transform));
			Scenes.Set(add, "m_btnAddBuoysGate", s.AddGate = SwapButton("AddGate", add.transform));
			Scenes.Set(add, "m_btnAddStartLine", s.AddStartLine = SwapButton("AddStartLine", add.transform));
			Scenes.Set(add, "m_btnAddStartPoint", s.AddStartPoint = SwapButton("AddStartPoint", add.transform));
			Scenes.Set(add, "m_buoySimplePrefab", buoy);
			Scenes.Set(add, "m_buoyGatePrefab", gate);
			Scenes.Set(add, "m_startLinePrefab", startLine);
			Scenes.Set(add, "m_startPointGameObject", startPoint);
			Scenes.Set(add, "m_objectsContainerRectTransform", objects);
			Scenes.Set(add, "m_isAutoInit", true);

			var length = Ui("CourseLength", ui.transform, typeof(CanvasGroup)).AddComponent<RaceEditorCourseLengthDisplay>();
			Scenes.Set(length, "m_canvasGroup", length.GetComponent<CanvasGroup>());
			// The label starts with a "-" value. Tests read it back for the computed length, e.g.
			// "Race course total distance : 1400.0m" in CourseTests.
			Scenes.Set(length, "m_label", s.LengthLabel = Label("Label", length.transform, "Race course total distance : -"));
			Scenes.Set(length, "m_isAutoInit", true);

			// the wind simulator with its grid, and the wind manager it configures
			var windGo = Ui("WindSimulator", null);
			windGo.SetActive(false);
			// The simulator and its probe both sit at (500, 0, 500), the centre of the 1000 basin.
			windGo.transform.position = new Vector3(500f, 0f, 500f);
			var windManager = windGo.AddComponent<WindManager>();
			Scenes.Set(windManager, "windShadowHelper", new WindShadowHelper());
			Scenes.Set(windManager, "m_isAutoInit", true);
			var grid = windGo.AddComponent<WindGrid>();
			// The grid's sea material comes from a Resources asset named Sea. Resources.Load gives
			// null if no such asset is found.
			Scenes.Set(grid, "seaMat", Resources.Load<Material>("Sea"));
			s.WindSim = windGo.AddComponent<WindSimulator>();
			Scenes.Set(s.WindSim, "windGrid", grid);
			var probeGo = Ui("Probe", windGo.transform);
			probeGo.transform.position = new Vector3(500f, 0f, 500f);
			// The probe's speed and direction curves start empty.
			s.Probe = new WindSimulator.WindProbe { probeTransform = probeGo.transform, probeSpeedTimeline = new AnimationCurve(), probeDirectionTimeline = new AnimationCurve() };
			Scenes.Set(s.WindSim, "windProbes", new[] { s.Probe });

			// popups
			var popupLoad = Popup<RaceEditorPopupLoad>("PopupLoad", ui.transform);
			Scenes.Set(popupLoad, "m_selectorModel", Selector<RaceEditorRaceCourseSelector>(popupLoad.transform));
			Scenes.Set(popupLoad, "m_buttonLoad", s.PopupLoadButton = SwapButton("Load", popupLoad.transform));
			// Listeners that the scene file would hold are added in code, as here for the load
			// popup's Load.
			s.PopupLoadButton.Button.onClick.AddListener(popupLoad.Load);

			var popupTest = Popup<RaceEditorPopupTest>("PopupTest", ui.transform);
			Scenes.Set(popupTest, "m_selectorModel", Selector<RaceEditorBoatSelector>(popupTest.transform));
			Scenes.Set(popupTest, "m_btnTest", s.PopupTestButton = SwapButton("Test", popupTest.transform));

			var popupSave = Popup<RaceEditorPopupSave>("PopupSave", ui.transform);
			Scenes.Set(popupSave, "m_logCopy", s.LogCopy = Ui("LogCopy", popupSave.transform));
			Scenes.Set(popupSave, "m_logSave", s.LogSave = Ui("LogSave", popupSave.transform));
			Scenes.Set(popupSave, "m_logError", s.LogError = Label("LogError", popupSave.transform, ""));
			s.SaveButton = PlainButton("Save", popupSave.transform);
			s.SaveButton.onClick.AddListener(popupSave.Save);
			s.CopyButton = PlainButton("Copy", popupSave.transform);
			s.CopyButton.onClick.AddListener(popupSave.Copy);

			s.WindEdition = Popup<RaceEditorPopupWindEdition>("PopupWindEdition", ui.transform);
			var edition = s.WindEdition.transform;
			// Only the sliders that tests move are kept through out parameters; the rest are
			// discarded with out _.
			var editable = new RaceEditorPopupWindEdition.WindEditable
			{
				windName = s.WindName = Field("WindName", edition, ""),
				tws = Editable(edition, "Tws", 60f),
				twd = Editable(edition, "Twd", 360f),
				amplitudes = new[] { Amplitude(edition, "Amplitude0", out _, out _, out _), Amplitude(edition, "Amplitude1", out s.AmpTws, out s.AmpDTws, out _) },
				meanSinusoids = new[] { Sinusoid(edition, "Mean0", out s.MeanPeriodMin, out _, out _, out _) },
				localSinusoids = new[] { Sinusoid(edition, "Local0", out _, out _, out _, out _) },
			};
			Scenes.Set(s.WindEdition, "windSim", s.WindSim);
			Scenes.Set(s.WindEdition, "windEditable", editable);
			Scenes.Set(s.WindEdition, "exportDone", Label("ExportDone", edition, "Exported"));
			// The export window starts hidden, with the export text field inside it.
			var exportWindow = Ui("ExportWindow", edition);
			exportWindow.SetActive(false);
			Scenes.Set(s.WindEdition, "exportWindow", exportWindow);
			Scenes.Set(s.WindEdition, "exportText", s.ExportText = Field("ExportText", exportWindow.transform, ""));
			s.ApplyButton = PlainButton("Apply", edition);
			s.ApplyButton.onClick.AddListener(s.WindEdition.ApplyChanges);
			s.ExportWindButton = PlainButton("Export", edition);
			s.ExportWindButton.onClick.AddListener(s.WindEdition.ExportJson);

			s.WindTime = Popup<RaceEditorPopupWindTime>("PopupWindTime", ui.transform);
			var time = s.WindTime.transform;
			Scenes.Set(s.WindTime, "windSim", s.WindSim);
			// The timeline slider runs up to 600.
			Scenes.Set(s.WindTime, "timelineSlider", s.Timeline = Slider("Timeline", time, 600f));
			Scenes.Set(s.WindTime, "timeMultiplierIncrease", s.TimeUp = PlainButton("TimeUp", time));
			Scenes.Set(s.WindTime, "timeMultiplierDecrease", PlainButton("TimeDown", time));
			Scenes.Set(s.WindTime, "timeMultiplierText", s.TimeMultiplierText = Label("TimeMultiplier", time, ""));
			Scenes.Set(s.WindTime, "timelineLabel", s.TimelineLabel = Label("TimelineLabel", time, ""));
			// The Toggle gets an Image beside it. The contrast toggle is not kept in a public
			// field.
			Scenes.Set(s.WindTime, "contrastToggle", Ui("Contrast", time, typeof(Image), typeof(Toggle)).GetComponent<Toggle>());

			s.PopupWind = Popup<RaceEditorPopupWind>("PopupWind", ui.transform);
			var windModel = Selector<RaceEditorWindSelector>(s.PopupWind.transform);
			// The wind selector row is built inactive before it is handed to the popup as its
			// model.
			windModel.gameObject.SetActive(false);
			Scenes.Set(s.PopupWind, "m_selectorModel", windModel);
			Scenes.Set(s.PopupWind, "m_windSim", s.WindSim);
			Scenes.Set(s.PopupWind, "m_buttonLoad", s.PopupWindLoadButton = SwapButton("Load", s.PopupWind.transform));
			// The wind popup holds the same edition and time popups that the data manager is given
			// below.
			Scenes.Set(s.PopupWind, "m_windEditionPopup", s.WindEdition);
			Scenes.Set(s.PopupWind, "m_windTimePopup", s.WindTime);
			s.PopupWindLoadButton.Button.onClick.AddListener(s.PopupWind.LoadWind);

			// the data manager with its buttons, fields and log
			s.Data = Ui("DataManager", ui.transform).AddComponent<RaceEditorDataManager>();
			var d = s.Data;
			s.PopupLog = Ui("PopupLog", ui.transform);
			s.PopupLog.SetActive(false);
			Scenes.Set(d, "m_popupLog", s.PopupLog);
			Scenes.Set(d, "m_logLabel", s.LogLabel = Label("Log", s.PopupLog.transform, ""));
			// The data manager's own buttons sit under it, and its popups are the instances built
			// above.
			Scenes.Set(d, "m_btnTest", s.TestButton = SwapButton("Test", d.transform));
			Scenes.Set(d, "m_btnWind", s.WindButton = SwapButton("Wind", d.transform));
			Scenes.Set(d, "m_btnWindEdition", SwapButton("WindEdition", d.transform));
			Scenes.Set(d, "m_btnExport", s.Export = SwapButton("Export", d.transform));
			Scenes.Set(d, "m_btnLoad", s.LoadButton = SwapButton("Load", d.transform));
			Scenes.Set(d, "m_popupLoad", popupLoad);
			Scenes.Set(d, "m_popupTest", popupTest);
			Scenes.Set(d, "m_popupWind", s.PopupWind);
			Scenes.Set(d, "m_popupWindEdition", s.WindEdition);
			Scenes.Set(d, "m_popupWindTime", s.WindTime);
			// The blocker also goes into the static field that Open waits on.
			Scenes.Set(d, "m_blocker", Blocker = Ui("Blocker", ui.transform));
			// The data fields start as "0" for the id, an empty description, "1.25" for the
			// coefficient, "4" for the randomness and "1" for the buoys radius.
			Scenes.Set(d, "m_inputId", s.Id = Field("Id", d.transform, "0"));
			Scenes.Set(d, "m_inputDesc", s.Desc = Field("Description", d.transform, ""));
			Scenes.Set(d, "m_inputBoatLengthToStartLineLengthCoefficient", s.Coefficient = Field("Coefficient", d.transform, "1.25"));
			Scenes.Set(d, "m_inputBeaconPositionRandomnessRadiusMeters", s.Randomness = Field("Randomness", d.transform, "4"));
			Scenes.Set(d, "m_inputBuoysRadius", s.BuoysRadius = Field("BuoysRadius", d.transform, "1"));
			Scenes.Set(d, "m_dropdownRaceImages", s.Pictures = Ui("Pictures", d.transform, typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>());
			Scenes.Set(d, "m_isAutoInit", true);
			// The export button opens the save popup directly.
			s.Export.Button.onClick.AddListener(() => popupSave.gameObject.SetActive(true));
			s.Validate = PlainButton("Validate", d.transform);
			// Validate is a plain button that calls the data manager's Validate, unlike the sprite
			// swap buttons wired through fields.
			s.Validate.onClick.AddListener(d.Validate);

			// The roots wake in this order: world, then wind, then UI. The data manager and the
			// other UI components therefore wake after the course objects and the wind simulator
			// are active.
			world.SetActive(true);
			windGo.SetActive(true);
			ui.SetActive(true);
		}

		// ---- the scene's templates ----

		static GameObject LegLineTemplate(Transform parent)
		{
			// A leg line with one number field, initially "?". CourseTests.Number types into the
			// last field of m_fields.
			var go = Ui("LegLine", parent);
			go.SetActive(false);
			var line = go.AddComponent<RaceEditorLegLine>();
			var numbers = Ui("Numbers", go.transform);
			Scenes.Set(line, "m_fields", new List<TMP_InputField> { Field("Number", numbers.transform, "?") });
			Scenes.Set(line, "m_buttonAdd", SwapButton("Add", numbers.transform));
			Scenes.Set(line, "m_buttonDelete", SwapButton("Delete", numbers.transform));
			Scenes.Set(line, "m_labelDistPrefix", Label("DistPrefix", numbers.transform, "Dist :"));
			Scenes.Set(line, "m_labelDistValue", Label("DistValue", numbers.transform, "-"));
			Scenes.Set(line, "m_buttonArrow", ScaleButton("Arrow", go.transform));
			var container = Ui("LegNumberContainer", go.transform);
			container.SetActive(false);
			Scenes.Set(line, "m_legNumberContainer", container);
			return go;
		}

		/// <summary>
		/// Builds one handle template of type T. Every handle gets an icon, X and Z grips, position
		/// fields, tools, and one In and one Out point. A RuntimeHandleWithRotation also gets
		/// rotation and size grips, left and right end grips, and position fields for each end.
		/// </summary>
		static GameObject HandleTemplate<T>(string name, Transform parent, Camera camera, RectTransform lines, GameObject legLine) where T : RuntimeHandle
		{
			var go = Ui(name, parent);
			go.SetActive(false);
			var handle = go.AddComponent<T>();
			var rt = go.GetComponent<RectTransform>();
			Scenes.Set(handle, "m_camera", camera);
			Scenes.Set(handle, "m_iconHandle", ScaleButton("Icon", go.transform));
			Scenes.Set(handle, "m_XHandle", ScaleButton("XHandle", go.transform));
			Scenes.Set(handle, "m_ZHandle", ScaleButton("ZHandle", go.transform));
			Scenes.Set(handle, "m_selectionImage", Ui("Selection", go.transform, typeof(Image)).GetComponent<Image>());
			var labels = Ui("Labels", go.transform);
			Scenes.Set(handle, "m_labelsContainer", labels);
			Scenes.Set(handle, "m_positionXInputField", Field("PositionX", labels.transform, "0.00"));
			Scenes.Set(handle, "m_positionZInputfield", Field("PositionZ", labels.transform, "0.00"));
			var tools = Ui("Tools", go.transform);
			Scenes.Set(handle, "m_toolsContainers", new[] { tools });
			Scenes.Set(handle, "m_validationButton", SwapButton("Validate", tools.transform).Button);
			Scenes.Set(handle, "m_deleteButton", SwapButton("Delete", tools.transform).Button);
			Scenes.Set(handle, "m_alwaysOnTopRectTransforms", new RectTransform[0]);
			// This is never reassigned, so the in and out points sit directly under the handle for
			// both handle kinds.
			Transform pointsParent = go.transform;
			if (handle is RuntimeHandleWithRotation)
			{
				var rotation = Ui("Rotation", go.transform);
				var size = Ui("Size", rotation.transform);
				var left = ScaleButton("Left", size.transform);
				var right = ScaleButton("Right", size.transform);
				// Anchors at x 0 and x 1 of the size container put the two end grips at its left
				// and right edges.
				left.GetComponent<RectTransform>().anchorMin = left.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 0.5f);
				right.GetComponent<RectTransform>().anchorMin = right.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0.5f);
				Scenes.Set(handle, "m_rotationContainer", rotation.GetComponent<RectTransform>());
				Scenes.Set(handle, "m_sizeContainer", size.GetComponent<RectTransform>());
				Scenes.Set(handle, "m_rotationHandle", ScaleButton("RotationHandle", rotation.transform));
				Scenes.Set(handle, "m_sizeHandle", ScaleButton("SizeHandle", rotation.transform));
				Scenes.Set(handle, "m_leftHandle", left);
				Scenes.Set(handle, "m_rightHandle", right);
				Scenes.Set(handle, "m_rotationInputField", Field("Rotation", labels.transform, "0.0"));
				Scenes.Set(handle, "m_sizeInputField", Field("Size", labels.transform, "0.00"));
				Scenes.Set(handle, "m_positionXInputFieldLeft", Field("PositionXLeft", labels.transform, "0.00"));
				Scenes.Set(handle, "m_positionZInputFieldLeft", Field("PositionZLeft", labels.transform, "0.00"));
				Scenes.Set(handle, "m_positionXInputFieldRight", Field("PositionXRight", labels.transform, "0.00"));
				Scenes.Set(handle, "m_positionZInputFieldRight", Field("PositionZRight", labels.transform, "0.00"));
			}
			var points = Ui("InOutPoints", pointsParent);
			Scenes.Set(handle, "m_inOutPointsContainer", points.GetComponent<RectTransform>());
			// Exactly two points are made per handle, one of each direction. Each holds the
			// handle, the camera, the lines container its lines go into, and the leg line
			// template.
			foreach (var type in new[] { InOutPoint.DirType.In, InOutPoint.DirType.Out })
			{
				var pointGo = Ui(type + "Point", points.transform);
				// Type is set directly on the component, not through Scenes.Set.
				var point = pointGo.AddComponent<InOutPoint>();
				point.Type = type;
				var icon = ScaleButton("Handle", pointGo.transform);
				Scenes.Set(point, "m_rootHandle", handle);
				Scenes.Set(point, "m_camera", camera);
				Scenes.Set(point, "m_rootRectTransform", rt);
				// Each point has its own Target child as its target rect.
				Scenes.Set(point, "m_targetRectTransform", Ui("Target", pointGo.transform).GetComponent<RectTransform>());
				Scenes.Set(point, "m_selfHandle", icon);
				Scenes.Set(point, "m_selfHandleIcon", icon.GetComponent<Image>());
				Scenes.Set(point, "m_rotationContainerRectTransform", pointGo.GetComponent<RectTransform>());
				// An In point starts turned 180 degrees, facing opposite an Out point at 0.
				Scenes.Set(point, "m_startRotation", type == InOutPoint.DirType.In ? 180f : 0f);
				Scenes.Set(point, "m_linesContainerTransform", lines);
				Scenes.Set(point, "m_linePrefab", legLine);
			}
			return go;
		}

		// ---- popup parts ----

		static T Popup<T>(string name, Transform parent) where T : Component
		{
			// Popups start inactive, so their components wake only when something activates them.
			var go = Ui(name, parent);
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		static T Selector<T>(Transform parent) where T : Component
		{
			var list = Ui("List", parent);
			var go = Ui("Row", list.transform);
			var selector = go.AddComponent<T>();
			Scenes.Wire(selector, 0);
			// Every Button in the row, inactive ones included, gets an Image as its target
			// graphic.
			foreach (var button in go.GetComponentsInChildren<Button>(true)) button.image = button.gameObject.AddComponent<Image>();
			return selector;
		}

		static RaceEditorPopupWindEdition.EditableSlider Editable(Transform parent, string name, float max)
		{
			// The label format is the name plus " {0}", e.g. "Tws {0}", and the label itself
			// starts empty.
			return new RaceEditorPopupWindEdition.EditableSlider { slider = Slider(name, parent, max), labelFormat = name + " {0}", labelText = Label(name + "Label", parent, "") };
		}

		static Transform SliderRoot(Transform parent, string name, float max, out Slider slider)
		{
			var root = Ui(name, parent);
			slider = Slider("Slider", root.transform, max);
			// The label drops "Value" from the name, e.g. "twsValue" gives "tws {0}".
			Label("Label", root.transform, name.Replace("Value", "") + " {0}");
			return root.transform;
		}

		static RaceEditorPopupWindEdition.EditableAmplitude Amplitude(Transform parent, string name, out Slider tws, out Slider dTws, out Slider dTwd)
		{
			var root = Ui(name, parent).transform;
			SliderRoot(root, "twsValue", 60f, out tws);
			SliderRoot(root, "dTwsValue", 30f, out dTws);
			SliderRoot(root, "dTwdValue", 90f, out dTwd);
			return new RaceEditorPopupWindEdition.EditableAmplitude { root = root };
		}

		static RaceEditorPopupWindEdition.EditableSinusoid Sinusoid(Transform parent, string name, out Slider periodMin, out Slider periodMax, out Slider twsCorr, out Slider twdCorr)
		{
			var root = Ui(name, parent).transform;
			SliderRoot(root, "periodMinValue", 3600f, out periodMin);
			SliderRoot(root, "periodMaxValue", 3600f, out periodMax);
			SliderRoot(root, "twsCorrValue", 2f, out twsCorr);
			SliderRoot(root, "twdCorrValue", 2f, out twdCorr);
			return new RaceEditorPopupWindEdition.EditableSinusoid { root = root };
		}

		// ---- widgets ----

		static GameObject Ui(string name, Transform parent, params Type[] components)
		{
			// Every widget gets a RectTransform. SetParent with worldPositionStays false keeps its
			// local placement, and a null parent leaves it at the scene root.
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (var t in components) go.AddComponent(t);
			return go;
		}

		static TMP_InputField Field(string name, Transform parent, string text)
		{
			// An input field is made with an Image beside it, and its starting text is set at
			// once.
			var field = Ui(name, parent, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
			field.text = text;
			return field;
		}

		static TextMeshProUGUI Label(string name, Transform parent, string text)
		{
			var label = Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
			label.text = text;
			return label;
		}

		static Button PlainButton(string name, Transform parent)
		{
			var go = Ui(name, parent, typeof(Image), typeof(Button));
			var button = go.GetComponent<Button>();
			// The button's own Image is set as its target graphic.
			button.image = go.GetComponent<Image>();
			return button;
		}

		static SpriteSwapButton SwapButton(string name, Transform parent)
		{
			var button = PlainButton(name, parent);
			// The SpriteSwapButton is added to an object that already has an Image and a Button.
			return button.gameObject.AddComponent<SpriteSwapButton>();
		}

		static ButtonScaleOnMouse ScaleButton(string name, Transform parent)
		{
			return Ui(name, parent, typeof(Image), typeof(ButtonScaleOnMouse)).GetComponent<ButtonScaleOnMouse>();
		}

		static Slider Slider(string name, Transform parent, float max)
		{
			var slider = Ui(name, parent, typeof(Slider)).GetComponent<Slider>();
			// The maximum is written to the slider's serialized m_MaxValue field, e.g. 600 for the
			// wind timeline.
			Scenes.Set(slider, "m_MaxValue", max);
			return slider;
		}

		// ---- what the player does ----

		static PointerEventData Pointer() { return new PointerEventData(EventSystem.current); }

		/// <summary>
		/// Each call builds a fresh PointerEventData on EventSystem.current, which Build created.
		/// ExecuteEvents.Execute then runs the handlers on the target object alone, with no raycast
		/// and no bubbling to parents, so where the widget sits on screen does not matter.
		/// </summary>
		public static void Press(Component target) { ExecuteEvents.Execute(target.gameObject, Pointer(), ExecuteEvents.pointerDownHandler); }
		public static void Release(Component target) { ExecuteEvents.Execute(target.gameObject, Pointer(), ExecuteEvents.pointerUpHandler); }
		public static void Enter(Component target) { ExecuteEvents.Execute(target.gameObject, Pointer(), ExecuteEvents.pointerEnterHandler); }
		public static void Exit(Component target) { ExecuteEvents.Execute(target.gameObject, Pointer(), ExecuteEvents.pointerExitHandler); }

		/// <summary>The screen point of a world point on the water, as the editor camera sees it.</summary>
		public Vector3 Screen(Vector3 world) { return Camera.WorldToScreenPoint(world); }

	}
}
