/*
 * Exercises sandbox mode in the editor: a scene builder adds hand-wired sandbox UI (boat list,
 * conditions panel, fake penalty) to the Gameplay scene on every build and records its widgets in
 * s_current for the tests to click. The main test boots to the lobby as a guest and starts a free
 * sail through a configured SandboxPlayButton. It then waits for the first listed boat to load and
 * the scene to rebuild, switches to another boat, nudges the wind and toggles a penalty. The other
 * two tests check boat config parsing with a malformed outline point, and that ids survive a round
 * trip through BoatConfigHelper.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using GameSparks.Server;
using Services.GameSparks;
using TMPro;
using Tests.Support;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Editor.CourseTests;
using static Tests.Editor.EditorScene;

namespace Tests.Editor
{
	public class SandboxTests
	{
		/// <summary>
		/// References to the widgets of one build of the sandbox UI. A new instance is made on each
		/// scene build, so comparing references tells one build from the next.
		/// </summary>
		sealed class Sandbox
		{
			public SandboxLoadBoatPanel Boats;
			public Button ShowBoats;
			public SpriteSwapButton LoadBoat;
			public SandboxConditionsPanel Conditions;
			public Button SpeedUp, SpeedDown, DirectionUp, DirectionDown;
			public TextMeshProUGUI Vrot, Twd, Tws;
		}

		/// <summary>
		/// Replaced every time the Gameplay builder runs, including the reload after a boat loads,
		/// so it always holds the newest scene's widgets.
		/// </summary>
		static Sandbox s_current;

		/// <summary>The sandbox's own objects in the Gameplay scene: the boat list, the conditions panel and
		/// the fake penalty key.</summary>
		static void BuildSandbox()
		{
			var s = s_current = new Sandbox();
			var root = new GameObject("Sandbox", typeof(RectTransform), typeof(Canvas));
			// The root stays inactive while components are added and their private fields are set.
			// Their Awake and OnEnable therefore run only when it is activated at the end, with
			// the fields already wired.
			root.SetActive(false);

			var boats = new GameObject("SandboxLoadBoatPanel", typeof(RectTransform));
			boats.transform.SetParent(root.transform, false);
			s.Boats = boats.AddComponent<SandboxLoadBoatPanel>();
			var container = new GameObject("Container", typeof(RectTransform));
			container.transform.SetParent(boats.transform, false);
			var row = new GameObject("Row", typeof(RectTransform));
			row.transform.SetParent(container.transform, false);
			var model = row.AddComponent<SandboxLoadBoatSelector>();
			Scenes.Wire(model, 0);
			// The select button gets an Image as its graphic, so it has something to tint when
			// clicked.
			Ui.Get<Button>(model, "m_buttonSelect").image = Ui.Get<Button>(model, "m_buttonSelect").gameObject.AddComponent<Image>();
			var load = new GameObject("Load", typeof(RectTransform), typeof(Image), typeof(Button));
			load.transform.SetParent(container.transform, false);
			load.GetComponent<Button>().image = load.GetComponent<Image>();
			s.LoadBoat = load.AddComponent<SpriteSwapButton>();
			// Private fields are set by name, as the scene would serialize them. With m_isAutoInit
			// set the panel starts itself; the main test waits for its m_isInit.
			Scenes.Set(s.Boats, "m_selectorModel", model);
			Scenes.Set(s.Boats, "m_btnLoad", s.LoadBoat);
			Scenes.Set(s.Boats, "m_container", container);
			Scenes.Set(s.Boats, "m_isAutoInit", true);
			s.ShowBoats = Button("Boats", root.transform);
			// Stands in for the scene's own wiring: the Boats button opens the list.
			s.ShowBoats.onClick.AddListener(s.Boats.Show);

			var panel = new GameObject("SandboxConditionsPanel", typeof(RectTransform));
			panel.transform.SetParent(root.transform, false);
			s.Conditions = panel.AddComponent<SandboxConditionsPanel>();
			// Only Vrot, Twd and Tws are kept in the Sandbox, because those are the only labels
			// the test reads back. Speed, heading and TWA labels are just handed to the panel.
			Scenes.Set(s.Conditions, "vrotText", s.Vrot = Text("Vrot", panel.transform));
			Scenes.Set(s.Conditions, "twdText", s.Twd = Text("Twd", panel.transform));
			Scenes.Set(s.Conditions, "twsText", s.Tws = Text("Tws", panel.transform));
			Scenes.Set(s.Conditions, "speedText", Text("Speed", panel.transform));
			Scenes.Set(s.Conditions, "headingText", Text("Heading", panel.transform));
			Scenes.Set(s.Conditions, "twaText", Text("Twa", panel.transform));
			Scenes.Set(s.Conditions, "windSpeedUp", s.SpeedUp = Button("WindSpeedUp", panel.transform));
			Scenes.Set(s.Conditions, "windSpeedDown", s.SpeedDown = Button("WindSpeedDown", panel.transform));
			Scenes.Set(s.Conditions, "windDirectionUp", s.DirectionUp = Button("WindDirectionUp", panel.transform));
			Scenes.Set(s.Conditions, "windDirectionDown", s.DirectionDown = Button("WindDirectionDown", panel.transform));

			// Made under the root so it activates with it; it needs no fields wired.
			new GameObject("SandboxFakePenalty", typeof(SandboxFakePenalty)).transform.SetParent(root.transform, false);
			root.SetActive(true);
		}

		/// <summary>
		/// Builds a clickable button under parent, with its Image assigned as the button's graphic.
		/// </summary>
		static Button Button(string name, Transform parent)
		{
			var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
			go.transform.SetParent(parent, false);
			go.GetComponent<Button>().image = go.GetComponent<Image>();
			return go.GetComponent<Button>();
		}

		static TextMeshProUGUI Text(string name, Transform parent)
		{
			var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
			go.transform.SetParent(parent, false);
			return go.GetComponent<TextMeshProUGUI>();
		}

		/// <summary>
		/// True only when the tutorial is in its free-sail state, its config's boat has this name,
		/// and the local user has a spawned boat object. The null checks on the user chain make it
		/// return false rather than throw, because it is polled while scenes reload.
		/// </summary>
		static bool InSandbox(string boat)
		{
			var tutorial = Singleton<TutorialManager>.Instance;
			var user = Singleton<UsersManager>.Instance != null ? Singleton<UsersManager>.Instance.LocalUser : null;
			return tutorial.StateMachine.CurrentState is StateTutoFree && tutorial.CurrentGameConfig != null
				&& tutorial.CurrentGameConfig.Boat.General.Name == boat && user != null && user.BoatData != null && user.BoatData.BoatObject != null;
		}

		[Fact]
		public void TheSandboxSailsTheChosenBoatInTheChosenWind()
		{
			using (var run = GameRun.Start())
			{
				// Sets the tutorial-done preference before the boot sequence reads it.
				PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
				// Cleared so the later wait only succeeds on a bundle loaded during this run.
				SandboxLoadBoatPanel.LoadedAssetBundleName = null;
				// The builder runs the regular Gameplay build and then the sandbox build, so the
				// sandbox is rebuilt on every Gameplay load.
				EngineSettings.SceneBuilders["Gameplay"] = () => { Scenes.BuildGameplay(); BuildSandbox(); };
				// Polls for up to 60 seconds, pressing the guest button whenever it shows and no
				// one is signed in, until the lobby reports loaded.
				Assert.True(run.Until(() =>
				{
					if (Scenes.GuestButtonShown && !GS.Authenticated) Scenes.PressGuestButton();
					return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
				}, 60f));

				// the debug play button of the lobby, set up for a free sail from (300, 300) heading east
				var play = new GameObject("SandboxPlayButton", typeof(RectTransform), typeof(Image), typeof(Button));
				var button = play.AddComponent<SandboxPlayButton>();
				// The start position (300, 300) and heading 90 are what the later checks compare:
				// the boat must be within 20 units of that point in x and z, and its heading must
				// read 90.
				Scenes.Set(button, "forcedState", new TutorialManager.StateData { Name = "StateTutoFree", StreamingAssetsGameConfigFileName = "Tutorial/Tutorial.xml", StartPosition = new Vector2(300f, 300f), StartHeading = 90f, DurationS = -1f, IsDefaultStart = true });
				Scenes.Set(button, "forcedWindData", new TutorialManager.HeadWindData { MaxTwaDegrees = 20f });
				play.GetComponent<Button>().image = play.GetComponent<Image>();
				// The click listener is added by hand because nothing else wires this button.
				play.GetComponent<Button>().onClick.AddListener(button.OnClick);
				Ui.Click(play.GetComponent<Button>());

				// the boat list comes from Boat_GetConfigList; its first boat is loaded at once, which
				// reloads the scene with it
				Assert.True(run.Until(() => SandboxLoadBoatPanel.LoadedAssetBundleName == "vrships-j70", 30f), string.Join("\n", run.Exceptions));
				// Kept so the next wait can tell the reloaded scene's sandbox from this one.
				var first = s_current;
				Assert.True(run.Until(() => s_current != first && InSandbox("J70") && Ui.Get<bool>(s_current.Boats, "m_isInit"), 30f), string.Join("\n", run.Exceptions));
				Assert.True(Singleton<TutorialManager>.Instance.SandboxMode);
				Ui.Click(s_current.ShowBoats);
				Frames();
				Assert.True(Ui.Get<GameObject>(s_current.Boats, "m_container").activeSelf);
				// Single throws unless exactly one selector in the list is named Star.
				var star = UnityEngine.Object.FindObjectsOfType<SandboxLoadBoatSelector>().Single(b => b.BoatConfig.General.Name == "Star");
				Ui.Click(Ui.Get<Button>(star, "m_buttonSelect"));
				Ui.Click(s_current.LoadBoat);
				Assert.True(run.Until(() => InSandbox("Star"), 30f), string.Join("\n", run.Exceptions));
				Assert.Equal("vrships-star", SandboxLoadBoatPanel.LoadedAssetBundleName);
				var user = Singleton<UsersManager>.Instance.LocalUser;
				Assert.Equal("Star", Singleton<GameplayManager>.Instance.LevelConfig.Boat.General.Name);
				var at = user.BoatData.BoatObject.transform.position;
				// Distance is measured in the x-z plane, ignoring height: a boat at (305, y, 296)
				// is 6.4 away and passes.
				Assert.True(new Vector2(at.x - 300f, at.z - 300f).magnitude < 20f, at.ToString());
				// Precision 0 compares after rounding to whole degrees.
				Assert.Equal(90f, user.BoatData.DisplayedState.Rotation.HeadingDegrees, 0);

				// the wind is nudged from the conditions panel, which reads the boat's conditions back
				var wind = Singleton<GameplayManager>.Instance.LevelConfig.Wind;
				// The means are captured before the clicks so the expected values can be derived
				// from them.
				float speed = wind.WindSpeedMean, direction = wind.WindDirectionMean;
				Ui.Click(s_current.SpeedUp);
				Ui.Click(s_current.SpeedUp);
				Ui.Click(s_current.DirectionDown);
				// Two SpeedUp clicks and one DirectionDown click move the means by +2 and −1: a
				// speed of 12 becomes 14 and a direction of 45 becomes 44.
				Assert.Equal((int)speed + 2, wind.WindSpeedMean);
				Assert.Equal((int)direction - 1, wind.WindDirectionMean);
				Assert.Equal(wind.WindSpeedMean, Singleton<WindManager>.Instance.Wind.GetOverallWind().Speed);
				// One second of play lets the boat state and the panel labels refresh. The labels
				// use formats "0", "0°" and "0.0", so a TWS of 13.6 must read "14".
				run.Run(1f);
				var state = user.BoatData.DisplayedState;
				Assert.Equal(state.Wind.TwsKnots.ToString("0"), s_current.Tws.text);
				Assert.Equal(state.Wind.TwdDegrees.ToString("0°"), s_current.Twd.text);
				Assert.Equal(state.Rotation.Speed.ToString("0.0"), s_current.Vrot.text);

				// X toggles a fake penalty on the local boat
				Input.SimulateKey(KeyCode.X, true);
				Frames();
				Input.SimulateKey(KeyCode.X, false);
				Assert.True(user.HasPenalty);
				Assert.True(user.BoatData.LastNetworkState.Penalty.IsActive);
				var penalties = Ui.Get<PenaltiesPanel>(UnityEngine.Object.FindObjectOfType<PenaltiesPanelMaster>(), "penaltiesPanel");
				// The penalties panel shows the change one frame after the user's state changes.
				Frames();
				Assert.True(penalties.IsOn);
				Input.SimulateKey(KeyCode.X, true);
				Frames();
				Input.SimulateKey(KeyCode.X, false);
				Assert.False(user.HasPenalty);
				Assert.False(user.BoatData.LastNetworkState.Penalty.IsActive);
				Frames();
				Assert.False(penalties.IsOn);
				Assert.Empty(run.Exceptions);
			}
		}

		/// <summary>An outline point that is not an object reads as (0, 0); the boat list still loads.</summary>
		[Fact]
		public void TheBoatListLoadsWhenAnOutlinePointIsNotAnObject()
		{
			using (var run = Tests.Account.Lobby.Start())
			{
				// the J70's upwind outline holds a number among its points
				var list = GSJson.From(@"{ ""scriptData"": { ""rc"": ""ok"", ""res"": [
					{ ""general"": { ""boatId"": 50, ""name"": ""J70"", ""unityTag"": ""j70"", ""unityPrefabName"": ""j70"", ""visualScaling"": 0.5 },
					  ""outline"": { ""pointsUpwind"": [ { ""x"": 1, ""y"": 3 }, 7, { ""x"": -1, ""y"": 3 } ] } },
					{ ""general"": { ""boatId"": 40, ""name"": ""Star"", ""unityTag"": ""star"", ""unityPrefabName"": ""star"", ""visualScaling"": 0.5 } } ] } }");
				// The handler returns the same parsed list for every Boat_GetConfigList call.
				GameSparksServer.SetHandler("Boat_GetConfigList", (p, r) => (Dictionary<string, object>)list);

				ResponseGetBoatConfigs boats = null;
				Singleton<GameSparksManager>.Instance.GetBoatConfigs(response => boats = response);
				Assert.True(run.Until(() => boats != null, 10f), string.Join("\n", run.Exceptions));
				Assert.True(boats.IsValid);
				Assert.Equal(new[] { "J70", "Star" }, boats.Data.Select(b => b.General.Name));
				var outline = boats.Data[0].Outline;
				// The bare 7 between the two object points reads as (0, 0), and the list stays in
				// order.
				Assert.Equal(new[] { "1 3", "0 0", "-1 3" }, outline.PointsUpwind.Select(c => c.x + " " + c.y));
				// The data gives the J70 no downwind outline, yet it reads the same three points
				// as upwind.
				Assert.Equal(new[] { "1 3", "0 0", "-1 3" }, outline.PointsDownwind.Select(c => c.x + " " + c.y));
				Assert.Empty(run.Exceptions);
			}
		}

		/// <summary>A boat config copied for editing keeps its training and private race ids.</summary>
		[Fact]
		public void AnEditedBoatConfigKeepsItsTrainingAndPrivateRaceIds()
		{
			// Starts from the default config, sets both ids, then copies it in and out through the
			// helper.
			var config = new GSBoatConfig().FromDefault();
			config.General.TrainingChallengeId = 12;
			config.General.PrivateChallengeId = 34;
			var helper = ScriptableObject.CreateInstance<BoatConfigHelper>();
			helper.SetConfig(config);
			var edited = helper.GetConfig();
			Assert.Equal(12, edited.General.TrainingChallengeId);
			Assert.Equal(34, edited.General.PrivateChallengeId);
		}
	}
}
