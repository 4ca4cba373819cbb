// What the scenes hold, built as the engine would build them from the scene files (which are not in
// this build): the objects and the references between them that the scripts need to run.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	public const string Loading = "Loading";
	public const string Lobby = "Lobby";

	static GameObject s_guestButton;

	/// <summary>The Loading scene: GameManager with its SceneController and fade panels, the player's
	/// manager, and the scene objects that the managers' Init finds.</summary>
	public static void BuildLoading()
	{
		var root = new GameObject("GameManager");
		root.SetActive(false);
		var sceneController = root.AddComponent<SceneController>();
		var blocker = Ui("LoadingBlocker", root.transform, typeof(CanvasGroup));
		blocker.GetComponent<CanvasGroup>().alpha = 1f;
		Set(sceneController, "m_loadingBlockerCanvasGroup", blocker.GetComponent<CanvasGroup>());
		Set(sceneController, "m_container", blocker);
		Set(sceneController, "m_imagesLeft", new[] { Ui("PanelLeft", blocker.transform, typeof(Image)).GetComponent<Image>() });
		Set(sceneController, "m_imagesRight", new[] { Ui("PanelRight", blocker.transform, typeof(Image)).GetComponent<Image>() });
		Set(sceneController, "m_moveTweenSetup", new SceneController.MoveTweenSetup());

		// scene objects that the managers' Init finds (inactive until then), with their references
		Blank<SoundsManager>("SoundsManager");
		// the popups live across scenes
		Blank<UpdateAppPopupDialog>("UpdateAppPopupDialog").gameObject.AddComponent<DontDestroyOnLoad>();
		Blank<LoggedTwicePopupDialog>("LoggedTwicePopupDialog").gameObject.AddComponent<DontDestroyOnLoad>();
		var textPopup = Blank<SimpleTextPopupDialog>("SimpleTextPopupDialog");
		textPopup.gameObject.AddComponent<DontDestroyOnLoad>();
		Ui("Label", textPopup.transform.Find("confirmButton"), typeof(TextMeshProUGUI));
		Blank<SimpleTextFieldPopupDialog>("SimpleTextFieldPopupDialog").gameObject.AddComponent<DontDestroyOnLoad>();
		Blank<PlayerInfoHelper>("PlayerInfoHelper");
		AutoInit(Blank<BoatsDecorationsManager>("BoatsDecorationsManager"));
		var currencies = Blank<CurrenciesManager>("CurrenciesManager");
		foreach (var button in currencies.GetComponentsInChildren<Button>(true)) button.image = button.GetComponent<Image>() ?? button.gameObject.AddComponent<Image>();
		AutoInit(currencies);
		var input = Blank<InputManager>("InputManager");
		Set(input, "left", new KeyEvent { keyCode = KeyCode.LeftArrow, keyState = KeyState.Hold });
		Set(input, "right", new KeyEvent { keyCode = KeyCode.RightArrow, keyState = KeyState.Hold });
		Set(input, "sailType", new KeyEvent { keyCode = KeyCode.Space });
		Set(input, "toggleCameraUp", new KeyEvent { keyCode = KeyCode.UpArrow });
		Set(input, "toggleCameraDown", new KeyEvent { keyCode = KeyCode.DownArrow });
		((UnityEngine.Events.UnityEvent)typeof(InputManager).GetField("onToggleSailType", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(input)).AddListener(input.TryToChangeSail);

		var gameManager = root.AddComponent<GameManager>();
		Set(gameManager, "sceneController", sceneController);
		Set(gameManager, "m_isAutoInit", true);
		root.SetActive(true);

		new GameObject("PlayerManager", typeof(PlayerManager));
		var tutorial = Blank<TutorialManager>("TutorialManager");
		Set(tutorial, "m_isAutoInit", true);
		tutorial.gameObject.SetActive(true);
		AutoInit(Blank<BoatsListManager>("BoatsListManager"));
		AutoInit(Blank<ReconnectManager>("ReconnectManager"));
		AutoInit(Blank<CouldNotJoinRacePopupDialog>("CouldNotJoinRacePopupDialog", root.transform));
	}

	/// <summary>The Lobby scene: the event system and the GameSparks login menu with its sign-in form.</summary>
	public static void BuildLobby()
	{
		new GameObject("EventSystem", typeof(EventSystem));
		var menuGo = Ui("GSLoginMenu", null);
		menuGo.SetActive(false);
		var menu = menuGo.AddComponent<GSLoginMenuSingleton>();
		var canvas = Ui("Canvas", menuGo.transform, typeof(Canvas), typeof(CanvasGroup));
		Set(canvas.AddComponent<FadeInOnEnable>(), "m_targetCanvasGroup", canvas.GetComponent<CanvasGroup>());
		var bg = Ui("Background", canvas.transform, typeof(Image));
		var fullBg = Ui("FullBackground", canvas.transform, typeof(Image));
		var mainPopup = Ui("SignInPopup", canvas.transform);
		mainPopup.SetActive(false);
		var form = mainPopup.AddComponent<GameSparksAuthForm>();
		Set(form, "userNameInput", Ui("Email", mainPopup.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
		Set(form, "passwordInput", Ui("Password", mainPopup.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
		Set(form, "authButton", Ui("SignInButton", mainPopup.transform, typeof(Image), typeof(Button)).GetComponent<Button>());
		Set(form, "resendPassButton", Ui("ResendPasswordButton", mainPopup.transform, typeof(Button)));
		Set(form, "CGUButton", Ui("TermsButton", mainPopup.transform, typeof(Button)));
		Set(form, "m_errorText", Ui("Error", mainPopup.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
		Set(form, "m_screenManager", menu);
		s_guestButton = Ui("GuestButton", mainPopup.transform, typeof(Image), typeof(Button));
		s_guestButton.GetComponent<Button>().onClick.AddListener(form.OnAuthGuestSubmit);
		Set(menu, "mainPopup", mainPopup);
		Set(menu, "secondaryPopups", new GameObject[0]);
		Set(menu, "bg", bg);
		Set(menu, "fullBg", fullBg);
		Set(menu, "guestButton", s_guestButton);
		Set(menu, "canvas", canvas.GetComponent<Canvas>());
		Set(menu, "m_isAutoInit", true);
		menuGo.SetActive(true);
	}

	/// <summary>True while the login menu offers to play as a guest.</summary>
	public static bool GuestButtonShown { get { return s_guestButton && s_guestButton.activeInHierarchy; } }

	/// <summary>Taps the guest button, as the player does.</summary>
	public static void PressGuestButton()
	{
		ExecuteEvents.Execute(s_guestButton, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	/// <summary>A scene object (inactive) carrying T, whose scene references are blank objects.</summary>
	public static T Blank<T>(string name, Transform parent = null) where T : Component
	{
		var go = Ui(name, parent);
		go.SetActive(false);
		var component = go.AddComponent<T>();
		Wire(component, 0);
		return component;
	}

	/// <summary>Gives every empty scene reference of a component a blank object of the field's type (a
	/// child of the component's object), as a scene holds them; art gets a blank placeholder.</summary>
	public static void Wire(Component component, int depth)
	{
		for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsStatic || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(component) != null) continue;
				object value = BlankValue(f.FieldType, f.Name, component, depth);
				if (value != null) f.SetValue(component, value);
			}
	}

	static object BlankValue(Type type, string name, Component owner, int depth)
	{
		if (type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType())) return Array.CreateInstance(type.GetElementType(), 0);
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
		if (type == typeof(GameObject)) return Ui(name, owner.transform);
		if (type == typeof(Transform) || type == typeof(RectTransform)) return Ui(name, owner.transform).transform;
		if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Material) || type == typeof(AudioClip))
			return Resources.Load(name, type == typeof(Texture) ? typeof(Texture2D) : type);
		if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || depth > 2 || IsSingleton(type) || type.IsInstanceOfType(owner)) return null;
		var go = Ui(name, owner.transform);
		var c = go.GetComponent(type) ?? go.AddComponent(type);
		if (c != null) Wire(c, depth + 1);
		return c;
	}

	/// <summary>True for the game's Singleton&lt;T&gt; managers.</summary>
	public static bool IsSingleton(Type t)
	{
		for (; t != null; t = t.BaseType)
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Singleton<>)) return true;
		return false;
	}

	static GameObject Ui(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent, false);
		foreach (var t in components) go.AddComponent(t);
		return go;
	}

	/// <summary>Sets a serialized field, as the scene file does.</summary>
	public static void Set(object target, string field, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (f != null) { f.SetValue(target, value); return; }
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
