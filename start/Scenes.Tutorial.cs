// The sailing school's own objects in the Gameplay scene (panel, key prompts, highlights, tips, end
// screen, skip button, hidden doors), and the Resources prefabs its steps instantiate, as placeholders
// carrying the project's components.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>The hidden doors of the lessons (legId -1, -2, ...): a point (world x east, z north) and
	/// the door's y rotation; the door's line runs along its right axis (east-west here).</summary>
	public static readonly Vector4[] TutorialDoors =
	{
		new Vector4(400f, 0f, 300f, 0f),
		new Vector4(400f, 0f, 330f, 0f),
		new Vector4(400f, 0f, 270f, 0f),
		new Vector4(400f, 0f, 250f, 0f),
	};

	/// <summary>
	/// One object per entry, each named after its type. TutorialHightlightBuoy is listed twice and
	/// so gets two objects with the same name.
	/// </summary>
	static readonly Type[] s_tutorialParts =
	{
		typeof(TutorialUI), typeof(TutorialPanel), typeof(TutorialKeyDisplayManager), typeof(TutorialHightlightRedThumb),
		typeof(TutorialHightlightGreenThumb), typeof(TutorialHightlightBuoy), typeof(TutorialHightlightBuoy), typeof(TutorialHightlightControls),
		typeof(TutorialHightlightWindSock), typeof(TutorialHightlightWindSockSchool), typeof(TutorialHighlightCameraButton),
		typeof(TutorialHighlightWindAllure), typeof(TutorialHightlightPressTouchAuto), typeof(TutorialTipCameraKey), typeof(TutorialTipChangeSail),
		typeof(TutorialTipCrossLine), typeof(TutorialTipGoAround), typeof(TutorialTipGoAroundBackUpwind), typeof(TutorialTipGoAroundFrontDownwind),
		typeof(TutorialTipGoAroundFrontUpwind), typeof(TutorialTipLeftRight), typeof(TutorialTipPrioUnderWindDownwindLeft),
		typeof(TutorialTipPrioUnderWindDownwindRight), typeof(TutorialTipPrioUnderWindUpwindLeft), typeof(TutorialTipPrioUnderWindUpwindRight),
		typeof(TutorialTipThreeLengthPrio), typeof(TutorialTipVMG), typeof(TutorialTipWindPower), typeof(TutorialTipZoom),
		typeof(EndScreenMissionManager), typeof(HiddenDoorTuto),
	};

	/// <summary>Adds the tutorial's objects to the Gameplay scene; its builder calls this while a tutorial runs.</summary>
	public static void BuildTutorial()
	{
		RegisterTutorialPrefabs();
		var canvas = Ui("TutorialCanvas", null, typeof(Canvas), typeof(CanvasGroup));
		// The canvas stays inactive while the parts are configured, so each part's Awake runs only
		// after its references are set.
		canvas.SetActive(false);
		foreach (Type t in s_tutorialParts)
		{
			var go = Ui(t.Name, canvas.transform);
			if (t == typeof(TutorialHightlightPressTouchAuto)) go.AddComponent<Image>();
			if (t == typeof(TutorialHightlightRedThumb) || t == typeof(TutorialHightlightGreenThumb))
			{
				var thumb = Ui("rootDisplay", go.transform, typeof(CanvasGroup));
				thumb.SetActive(false);
				// The thumb highlights add their component here, and the lookup below then finds
				// it instead of adding a second one.
				Set(go.AddComponent(t), "rootDisplay", thumb);
			}
			var c = go.GetComponent(t) ?? go.AddComponent(t);
			if (c is TutorialUI)
			{
				Set(c, "m_skipButton", SwapButton("SkipButton", canvas.transform, typeof(TutoSkipButton)));
				var camera = SwapButton("CameraButton", canvas.transform, null);
				camera.Button.onClick.AddListener(() => Singleton<InputManager>.Instance.Toggle(InputToggle.Camera));
				Set(c, "m_cameraButton", camera);
			}
			// Only the wind-allure highlight and the VMG tip get Image fields; every other type
			// gets none.
			foreach (string f in c is TutorialHighlightWindAllure ? new[] { "m_WindSockMain", "m_WindSockMini" } : c is TutorialTipVMG ? new[] { "m_progressBarre" } : new string[0])
				Set(c, f, Ui(f, go.transform, typeof(Image)));
			if (c is TutorialTipVMG) Set(c, "m_windSockGhost", Ui("m_windSockGhost", go.transform, typeof(CanvasGroup)));
			if (c is HiddenDoorTuto)
			{
				var doors = new List<GameObject>();
				foreach (Vector4 d in TutorialDoors)
				{
					var door = new GameObject("HiddenDoor");
					door.transform.SetParent(go.transform, false);
					// Position and rotation are in world space, so each door sits at its listed
					// coordinates whatever its parent.
					door.transform.position = new Vector3(d.x, d.y, d.z);
					door.transform.eulerAngles = new Vector3(0f, d.w, 0f);
					doors.Add(door);
				}
				Set(c, "listOfHiddenDoor", doors);
			}
			if (c is EndScreenMissionManager)
			{
				var root = Ui("Root", go.transform);
				Set(c, "rootObject", root);
				TutorialButton(root.transform, "QuitButton", typeof(TutorialQuitButton), "OnClick");
				TutorialButton(root.transform, "ReplayButton", typeof(TutorialSchoolButton), "OnClick");
				// Only the replay button repeats the mission.
				Set(root.transform.Find("ReplayButton").GetComponent<TutorialSchoolButton>(), "isRepeatMission", true);
				root.SetActive(false);
			}
			Wire(c, 0);
			// The key display's private root field is read by reflection after wiring, and that
			// root is hidden at start.
			if (c is TutorialKeyDisplayManager) ((GameObject)typeof(TutorialKeyDisplayManager).GetField("root", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(c)).SetActive(false);
		}
		TutorialButton(canvas.transform, "MenuQuitButton", typeof(TutorialQuitButton), "OnClick");
		canvas.SetActive(true);
	}

	static SpriteSwapButton SwapButton(string name, Transform parent, Type handler)
	{
		var go = Ui(name, parent, typeof(Image), typeof(SpriteSwapButton));
		go.GetComponent<UnityEngine.UI.Button>().image = go.GetComponent<Image>();
		if (handler != null) go.AddComponent(handler);
		Set(go.GetComponent<SpriteSwapButton>(), "m_button", go.GetComponent<UnityEngine.UI.Button>());
		Wire(go.GetComponent<SpriteSwapButton>(), 0);
		return go.GetComponent<SpriteSwapButton>();
	}

	static GameObject TutorialButton(Transform parent, string name, Type handler, string method)
	{
		var go = Ui(name, parent, typeof(Image), typeof(UnityEngine.UI.Button), handler);
		var target = go.GetComponent(handler);
		if (target is TutorialSchoolButton) Set(target, "m_button", go.GetComponent<UnityEngine.UI.Button>());
		Wire(target, 0);
		// The handler method is looked up by name at each click. It must be public, per-instance
		// and take no parameters.
		go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => handler.GetMethod(method).Invoke(target, null));
		return go;
	}

	/// <summary>Taps a tutorial button (SkipButton, CameraButton, MenuQuitButton; QuitButton and ReplayButton
	/// on the end screen), as the player does.</summary>
	public static void PressTutorialButton(string name)
	{
		// GameObject.Find only sees active objects, so QuitButton and ReplayButton can be found
		// only while the end screen's root is active.
		GameObject go = GameObject.Find(name);
		var data = new PointerEventData(EventSystem.current);
		// Down, up and then click, in the order a real tap sends them.
		ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
	}

	/// <summary>The prefabs under Resources/Prefabs/Tutorial that the steps and loaders instantiate.</summary>
	static void RegisterTutorialPrefabs()
	{
		// Registration runs only once. If the first prefab already loads, the whole set is taken
		// as registered.
		if (Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider") != null) return;
		// Each collider box is 1 by 10 by 1: thin and tall.
		TutorialPrefab("TutorialStartLineCollider", typeof(StartLineCollision)).GetComponent<BoxCollider>().size = new Vector3(1f, 10f, 1f);
		TutorialPrefab("TutorialLegCollider", typeof(LegCollision)).GetComponent<BoxCollider>().size = new Vector3(1f, 10f, 1f);
		TutorialPrefab("TutorialBoatIACollider", typeof(BoatIACollision));
		TutorialPrefab("TutorialStartArrow");
		var arrows = TutorialPrefab("TutorialBuoysArrows", typeof(TutorialBuoysArrows));
		var model = new GameObject("Model", typeof(MeshRenderer));
		model.transform.SetParent(arrows.transform, false);
		model.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		Set(arrows.GetComponent<TutorialBuoysArrows>(), "m_modelContainerTransform", model.transform);
		TutorialPrefab("WindArrowMain", typeof(WindArrowMain));
		TutorialPrefab("WindArrow", typeof(MeshRenderer), typeof(WindArrow));
		// Registers TrajectoryMission1 through TrajectoryMission10.
		for (int i = 1; i <= 10; i++) TutorialPrefab("TrajectoryMission" + i, typeof(MeshRenderer), typeof(AlphaArrow), typeof(MovingArrow));
	}

	static GameObject TutorialPrefab(string name, params Type[] components)
	{
		var go = EngineLoop.NewPrefab(name, components);
		if (go.GetComponent<MeshRenderer>() != null) go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		// The path prefix matches the Resources.Load check at the top of RegisterTutorialPrefabs.
		Resources.Register("Prefabs/Tutorial/" + name, go);
		return go;
	}
}
