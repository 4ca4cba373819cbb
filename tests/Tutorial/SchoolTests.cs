/*
 * Plays tutorial lessons end to end in a game run and checks how they behave. Each test starts in
 * the lobby and opens a lesson with its menu button. It then steers the boat with Helm waypoints
 * through Sail, or skips steps with SkipTo. It checks the state machine's step names, the panel
 * text, highlights, tips and the saved progress. Record captures step names, and a test clears it
 * before each segment so an asserted list covers only that segment, with "StateTutoLoading" before
 * every step. Private fields are read by reflection, server effects through GameSparksServer
 * player data and local ones through PlayerPrefs.
 */
using System.Linq;
using GameSparks.Server;
using UnityEngine;
using Xunit;
using static Tests.Tutorial.School;
using Tests.Support;

namespace Tests.Tutorial
{
	public class SchoolTests
	{
		/// <summary>
		/// Reads the private m_currentContent of the TutorialPanel singleton, which is the panel
		/// text being shown, so tests can compare it with translated strings.
		/// </summary>
		static string Panel { get { return (string)typeof(TutorialPanel).GetField("m_currentContent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(TutorialPanel.Instance); } }

		/// <summary>
		/// Expected texts come from this lookup rather than from the literal French, so a test
		/// compares the panel with whatever the manager returns for the key.
		/// </summary>
		static string Text(string key, string french) { return Singleton<TranslationManager>.Instance.Get(key, string.Empty, french); }

		[Fact]
		public void LessonOneFromTheSchoolMenuFailsAndReplaysOffTheLineThenEndsAndUnlocksLessonTwo()
		{
			using (var run = ToLobby())
			{
				// The user id is taken in the lobby so the server-side player record can be looked
				// up after the lesson ends.
				string userId = Singleton<GameSparksManager>.Instance.playerDetails.UserId;
				PressMenuButton(1);
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoMessageSchool1_1, 20f));
				Assert.Equal("Gameplay", Scene);
				// The lesson's start position is (120, 400) within 2 units, heading 90 degrees to
				// one decimal place.
				Assert.True(Vector2.Distance(new Vector2(120f, 400f), Helm.Position) < 2f);
				Assert.Equal(90f, Helm.Boat.Rotation.HeadingDegrees, 1);

				// the start line step: the player bears up and crosses the line's extension
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoStartLineSchool1, 40f));
				// Steering toward (230, 460) bears the boat up into the failure, which the red
				// thumb highlight marks.
				Assert.True(Sail(run, new Helm(new Vector2(230f, 460f)), () => TutorialHightlightRedThumb.Instance.IsVisible, 30f));
				// At failure the boat is north of y 415 and west of x 205. The message argument
				// adds the position and time to a failed assert.
				Assert.True(Helm.Position.y > 415f && Helm.Position.x < 205f, Helm.Position + " " + Time.time);
				Assert.Equal(Text("tutorial_base_panel_failure", "<color=#ff0000ff>Oups</color>, c'est raté...\nAllez, réessaie!"), Panel);
				// the step is played again from its own start position
				var steps = Record();
				Assert.True(run.Until(() => steps.Contains("StateTutoStartLineSchool1"), 20f));
				// A replay passes through exactly one loading state before the same step runs
				// again.
				Assert.Equal(new[] { "StateTutoLoading", "StateTutoStartLineSchool1" }, steps);
				// The step replays from its own start at (150, 400), not from the lesson's (120,
				// 400), within 3 units.
				Assert.True(Vector2.Distance(new Vector2(150f, 400f), Helm.Position) < 3f);

				// straight through the line and the two gates
				steps.Clear();
				Assert.True(Sail(run, new Helm(new Vector2(400f, 400f)), () => Fsm.CurrentState is StateTutoEndSchool1, 120f));
				// One leg per gate: every step is entered through StateTutoLoading, ending on the
				// end screen.
				Assert.Equal(new[] { "StateTutoLoading", "StateTutoBuoysSchool1_1", "StateTutoLoading", "StateTutoBuoysSchool1_2", "StateTutoLoading", "StateTutoEndSchool1" }, steps);
				var manager = TutorialManager.Instance;
				// Index 0 of mission_finished_list is lesson 1. Both unlocked_mission and
				// selected_mission move on to 2.
				Assert.Equal(1, manager.mission_finished_list[0]);
				Assert.Equal(2, manager.unlocked_mission);
				Assert.Equal(2, manager.selected_mission);
				Assert.True(GameObject.Find("QuitButton") != null);
				// After five more seconds the state is unchanged, so the end screen waits for the
				// player rather than moving on.
				run.Run(5f);
				Assert.True(Fsm.CurrentState is StateTutoEndSchool1);
				Assert.True(manager.ShouldHideStartLine);
				// schoolLevel in the server's scriptData must reach 1 within 5 seconds.
				// TryGetValue keeps the wait from throwing while the key is still absent.
				Assert.True(run.Until(() => ((System.Collections.Generic.Dictionary<string, object>)GameSparksServer.FindPlayer(userId).BaseData["scriptData"]).TryGetValue("schoolLevel", out object level) && System.Convert.ToInt32(level) == 1, 5f));

				Scenes.PressTutorialButton("QuitButton");
				Assert.True(run.Until(() => Scene == "Lobby" && !manager.IsRunning, 20f));
				// Local progress mirrors the manager: SchoolUnlocked holds 2 and SchoolFinished_0
				// holds 1.
				Assert.Equal(2, PlayerPrefs.GetInt("OBRAREN_SchoolUnlocked"));
				Assert.Equal(1, PlayerPrefs.GetInt("OBRAREN_SchoolFinished_0"));
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void RaceTutorialStepsPassOnTheKeysTheWindSideTheCameraButtonTheBuoyRoundingsAndTheFinishLine()
		{
			using (var run = ToLobby())
			{
				var steps = Record();
				PressMenuButton(0);
				// Menu button 0 opens the race tutorial, whose first step is the welcome panel.
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoWelcome && TutorialPanel.Instance.IsShowing, 20f));
				Assert.Equal(Text("tutorial_welcome_panel", "<b>Bienvenue!</b>\nAvant de commencer, voici quelques indications pour manœuvrer ton bateau"), Panel);

				// the wind comes over the port side of a boat heading 45 (wind from 0)
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoWind && TutorialPanel.Instance.IsShowing, 20f));
				// The wind step names the side the wind comes over both as "left" and as "port".
				Assert.Contains(Text("generic_adj_leftside_m", "gauche"), Panel);
				Assert.Contains(Text("generic_portside", "bâbord"), Panel);

				// three seconds on the left arrow key turn the boat to port and pass the steering step; the key prompt shows
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoTack, 20f));
				// The heading before the key press is the baseline for the turn checked after the
				// step passes.
				float heading = Helm.Boat.Rotation.HeadingDegrees;
				Input.SimulateKey(KeyCode.LeftArrow, true);
				// The key prompt is not up at the moment of the press; it must appear within 10
				// seconds and name a real key type.
				Assert.False(TutorialKeyDisplayManager.Instance.isShown);
				Assert.True(run.Until(() => TutorialKeyDisplayManager.Instance.isShown, 10f));
				Assert.NotEqual(TutorialKeyDisplayManager.listOfKeyType.NONE, TutorialKeyDisplayManager.Instance.currentKeyDisplayed);
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoStartLine, 10f));
				Input.SimulateKey(KeyCode.LeftArrow, false);
				// A heading more than 30 degrees below the baseline means the boat turned to port.
				Assert.True(Helm.Boat.Rotation.HeadingDegrees < heading - 30f);
				// The prompt is hidden again once the steering step has passed.
				Assert.False(TutorialKeyDisplayManager.Instance.isShown);

				// through the start line, then the windward mark rounded on the wrong side: played again
				Assert.True(Sail(run, new Helm(new Vector2(433f, 200f), new Vector2(433f, 250f), new Vector2(460f, 380f), new Vector2(450f, 420f)),
					() => Panel == Text("tutorial_base_panel_failure", "<color=#ff0000ff>Oups</color>, c'est raté...\nAllez, réessaie!"), 150f));
				// On failure the state is still StateTutoBuoys, compared by name.
				Assert.Equal("StateTutoBuoys", Fsm.CurrentState.Name);
				// East of x 433 and south of y 405 is where the waypoints left the boat when the
				// mark was rounded the wrong way.
				Assert.True(Helm.Position.x > 433f && Helm.Position.y < 405f);
				steps.Clear();
				Assert.True(run.Until(() => steps.Contains("StateTutoBuoys"), 20f));
				// The buoy step replays from (433, 250), its own start.
				Assert.True(Vector2.Distance(new Vector2(433f, 250f), Helm.Position) < 3f);

				// the windward mark left to starboard, the leeward mark to port, the camera button, a pinch, the finish
				Assert.True(Sail(run, new Helm(new Vector2(420f, 395f), new Vector2(433f, 412f), new Vector2(446f, 405f), new Vector2(385f, 305f), new Vector2(390f, 290f), new Vector2(433f, 240f), new Vector2(433f, 225f)), () =>
				{
					// The camera button is pressed only on every 30th frame, so the step sees
					// spaced taps rather than one each frame.
					if (Fsm.CurrentState is StateTutoCamera && Time.frameCount % 30 == 0) Scenes.PressTutorialButton("CameraButton");
					// Two touches 80 units apart, each moving 10 units outward, make a spreading
					// pinch. On other frames, including every camera-step frame, SimulateTouch is
					// called with no touches.
					if (Fsm.CurrentState is StateTutoZoom && Time.frameCount % 30 == 0)
						Input.SimulateTouch(new Touch { fingerId = 1, position = new Vector2(600f, 360f), deltaPosition = new Vector2(-10f, 0f), phase = TouchPhase.Moved },
							new Touch { fingerId = 2, position = new Vector2(680f, 360f), deltaPosition = new Vector2(10f, 0f), phase = TouchPhase.Moved });
					else Input.SimulateTouch();
					return Fsm.CurrentState is StateTutoEnd;
				}, 200f));
				// From the replayed buoy step to the end, each step appears once, each after a
				// loading state.
				Assert.Equal(new[] { "StateTutoLoading", "StateTutoBuoys", "StateTutoLoading", "StateTutoBuoys2", "StateTutoLoading", "StateTutoCamera", "StateTutoLoading", "StateTutoZoom",
					"StateTutoLoading", "StateTutoFinishLine", "StateTutoLoading", "StateTutoEnd" }, steps);
				Assert.Empty(run.Exceptions);
			}
		}

		/// <summary>
		/// The boat state shown for user id 1, looked up with false as its second argument, is the
		/// other boat in the priority lessons.
		/// </summary>
		static AlvaRen.Common.BoatState Other { get { return Singleton<UsersManager>.Instance.GetUserById(1, false).BoatData.DisplayedState; } }

		/// <summary>
		/// Reports the private m_tutorialTip object's own active flag, which ignores whether its
		/// parents are active.
		/// </summary>
		static bool TipShown(MonoBehaviour tip) { return ((GameObject)tip.GetType().GetField("m_tutorialTip", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(tip)).activeSelf; }

		[Fact]
		public void PriorityLessonsSailTheOtherBoatOnItsOwnConfigAndPassOnlyClearOfIt()
		{
			using (var run = ToLobby())
			{
				// lesson 7: the other boat sails ahead at half the player's speed factor; sailing into it fails
				PressMenuButton(7);
				// The step is awaited together with the other boat's accessor, so the config reads
				// that follow have a boat behind them.
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoGoAroundBoat && TutorialManager.Instance.Boat_IA_Accessor != null, 40f));
				// Equal to three decimal places: half of the current game config's speed factor.
				Assert.Equal(0.5f * TutorialManager.Instance.CurrentGameConfig.Boat.Advance.SpeedFactor, TutorialManager.Instance.BoatConfig_IA.Advance.SpeedFactor, 3);
				Vector2 me = Helm.Position, other = Helm.Of(Other);
				run.Run(5f);
				// The ratio compares the distances both boats covered over the same 5 seconds. For
				// example, 50 units for the other boat against 100 for the player gives 0.5,
				// inside the 0.45–0.55 range.
				float ratio = Vector2.Distance(other, Helm.Of(Other)) / Vector2.Distance(me, Helm.Position);
				Assert.InRange(ratio, 0.45f, 0.55f);
				var steps = Record();
				// With no steering the player sails into the other boat, and the step restarts at
				// (520, 310).
				Assert.True(run.Until(() => steps.Contains("StateTutoGoAroundBoat"), 60f));
				Assert.True(Vector2.Distance(new Vector2(520f, 310f), Helm.Position) < 3f);

				// then clear to windward of it, 40 m ahead of its bow, and back up to the hidden line
				steps.Clear();
				// The waypoints take the boat west clear of the other boat and then up to the
				// finish of lesson 7.
				Assert.True(Sail(run, new Helm(new Vector2(500f, 320f), new Vector2(325f, 320f), new Vector2(290f, 350f)), () => Fsm.CurrentState is StateTutoEndSchool7, 120f));
				Assert.Equal(new[] { "StateTutoLoading", "StateTutoGoAroundBoatBackUpwind", "StateTutoLoading", "StateTutoEndSchool7" }, steps);
				Scenes.PressTutorialButton("QuitButton");
				Assert.True(run.Until(() => Scene == "Lobby", 20f));

				// lesson 9: each step's own tip shows while the step runs and is gone when it ends
				PressMenuButton(9);
				// Each priority step is awaited together with its own tip being active.
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoPrioUnderWindUpwindLeft && TipShown(TutorialTipPrioUnderWindUpwindLeft.Instance), 20f));
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoPrioUnderWindDownwindLeft && TipShown(TutorialTipPrioUnderWindDownwindLeft.Instance), 120f));
				// During the downwind step the other boat sails under gennaker.
				Assert.True(Other.Sails.IsInGennaker);
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoPrioUnderWindDownwindRight && TipShown(TutorialTipPrioUnderWindDownwindRight.Instance), 60f));
				// Once the next step runs, the previous step's tip is no longer active.
				Assert.False(TipShown(TutorialTipPrioUnderWindDownwindLeft.Instance));
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoEndSchool9, 60f));
				Assert.False(TipShown(TutorialTipPrioUnderWindDownwindRight.Instance));
				Scenes.PressTutorialButton("QuitButton");
				Assert.True(run.Until(() => Scene == "Lobby", 20f));

				// lesson 10: the other boat bears away by itself on reaching the three-length line
				PressMenuButton(10);
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoThreeLenghPrio, 40f));
				// IA_turnLeftOrder becomes true when the other boat is ordered to bear away. At
				// that moment it is above y 290.
				Assert.True(run.Until(() => TutorialManager.Instance.IA_turnLeftOrder, 60f));
				Assert.True(Helm.Of(Other).y > 290f);
				Assert.True(run.Until(() => !TutorialManager.Instance.IA_turnLeftOrder, 10f));
				// After the order clears, the other boat's heading is -125 degrees or lower.
				Assert.True(Other.Rotation.HeadingDegrees <= -125f);
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoEndSchool10, 30f));
				Assert.False(TipShown(TutorialTipThreeLengthPrio.Instance));
				// Index i holds lesson i+1, so the ones at indexes 6, 8 and 9 are lessons 7, 9 and
				// 10 finished in this test.
				Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 1, 0, 1, 1 }, TutorialManager.Instance.mission_finished_list);
				Assert.Empty(run.Exceptions);
			}
		}

		/// <summary>Taps the skip button on every step until the named one is reached.</summary>
		static bool SkipTo(Tests.Support.GameRun run, string step)
		{
			// At most 20 presses, so a step more than 20 skips away returns false.
			for (int i = 0; i < 20; i++)
			{
				// Each round waits for a tutorial step that has a SkipButton. If none appears
				// within 20 seconds, the search gives up.
				if (!run.Until(() => Fsm.CurrentState is StateTutoBase && GameObject.Find("SkipButton") != null, 20f)) return false;
				if (Fsm.CurrentState.Name == step) return true;
				Scenes.PressTutorialButton("SkipButton");
				// The 0.2 seconds let the skip start its transition before the next check.
				run.Run(0.2f);
			}
			return false;
		}

		[Fact]
		public void SkippedStepsAndAHeadingStepEndTheLessonReplayRestartsItQuitLeavesItAndProgressIsReadBackAtTheNextStart()
		{
			// The run's data folder is kept so the second run starts from the progress the first
			// one saved.
			string folder;
			using (var run = ToLobby())
			{
				folder = run.DataFolder;
				var manager = TutorialManager.Instance;
				PressMenuButton(2);
				var steps = Record();
				// skipped up to the step that asks to bear away to 125 degrees, which passes on the heading
				Assert.True(SkipTo(run, "StateTutoTackSchool1"));
				float passedAt = float.NaN;
				// The waypoint lies 2000 units away on heading -125 (sin −0.819, cos −0.574), so
				// the helm holds that heading without reaching it.
				Vector2 away = Helm.Position + 2000f * new Vector2(Mathf.Sin(-125f * Mathf.Deg2Rad), Mathf.Cos(-125f * Mathf.Deg2Rad));
				Assert.True(Sail(run, new Helm(away), () =>
				{
					// The heading is taken on the first frame the green thumb shows; NaN means it
					// has not shown yet.
					if (float.IsNaN(passedAt) && TutorialHightlightGreenThumb.Instance.IsVisible) passedAt = Helm.Boat.Rotation.HeadingDegrees;
					return Fsm.CurrentState is StateTutoBuoysSchool2_1;
				}, 30f));
				// The step passes within 5 degrees of the asked -125.
				Assert.InRange(passedAt, -130f, -120f);
				Assert.True(SkipTo(run, "StateTutoEndSchool2"));
				// Lesson 2 is Schools[1]. Its legs are flattened into step names and compared with
				// the recorded steps, loading states left out.
				Assert.Equal(TutorialLessons.Schools[1].SelectMany(leg => leg).Select(d => d.Name), steps.Where(n => n != "StateTutoLoading"));
				// Only index 1 is finished, and unlocked_mission moves on to 3.
				Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 }, manager.mission_finished_list);
				Assert.Equal(3, manager.unlocked_mission);

				// replay from the end screen: the lesson starts again at its first step
				steps.Clear();
				Scenes.PressTutorialButton("ReplayButton");
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoMessageSchool2_1, 20f));
				// Replay goes through one loading state to the lesson's first step, at its start
				// position (600, 300).
				Assert.Equal(new[] { "StateTutoLoading", "StateTutoMessageSchool2_1" }, steps);
				Assert.True(Vector2.Distance(new Vector2(600f, 300f), Helm.Position) < 3f);

				// quit from the in-game menu: back to the lobby, progress kept
				Scenes.PressTutorialButton("MenuQuitButton");
				Assert.True(run.Until(() => Scene == "Lobby" && !manager.IsRunning, 20f));
				Assert.Equal(3, manager.unlocked_mission);
				Application.Quit();
			}
			// A second run on the same folder checks that progress is read back at start.
			using (var again = Tests.Support.GameRun.Start(folder))
			{
				// The lobby gets up to 60 seconds to load, then 2 more seconds to settle before
				// the manager is read.
				Assert.True(again.Until(() => Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded, 60f));
				again.Run(2f);
				var manager = TutorialManager.Instance;
				Assert.False(manager.IsRunning);
				Assert.Equal(3, manager.unlocked_mission);
				Assert.Equal(1, manager.mission_finished_list[1]);
				// At the next start the selected lesson is 3, the same as the unlocked one.
				Assert.Equal(3, manager.selected_mission);
				Assert.Empty(again.Exceptions);
			}
		}

		/// <summary>
		/// Reads the private m_hasSucceeded of a tutorial step, which is true once that step has
		/// passed.
		/// </summary>
		static bool Passed(State step) { return (bool)typeof(StateTutoBase).GetField("m_hasSucceeded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(step); }

		/// <summary>The sail step waits three seconds on the wrong sail; then Space, and it passes only with the asked sail set, after the switch time.</summary>
		static void ChangeSail(Tests.Support.GameRun run, Helm helm, bool gennaker)
		{
			// The step is captured before sailing, so Passed keeps checking the same step even
			// after the machine has moved on.
			var step = Fsm.CurrentState;
			// Sailing 3 seconds on the wrong sail must not pass the step, so Sail returns false.
			Assert.False(Sail(run, helm, () => Passed(step), 3f));
			Assert.NotEqual(gennaker, Helm.Boat.Sails.IsInGennaker);
			float pressed = Time.time;
			// Space is held for a single engine step and then released, which makes one tap.
			Input.SimulateKey(KeyCode.Space, true);
			EngineLoop.Step();
			Input.SimulateKey(KeyCode.Space, false);
			Assert.True(Sail(run, helm, () => Passed(step), 10f));
			Assert.Equal(gennaker, Helm.Boat.Sails.IsInGennaker);
			// More than 2 seconds pass between the tap and the pass, which is the switch time.
			Assert.True(Time.time - pressed > 2f, (Time.time - pressed).ToString());
		}

		/// <summary>
		/// Ui.Get reads the named GameObject field of the wind highlight, and its Image's enabled
		/// flag shows whether that windsock is drawn.
		/// </summary>
		static UnityEngine.UI.Image Windsock(string field) { return Ui.Get<GameObject>(TutorialHighlightWindAllure.Instance, field).GetComponent<UnityEngine.UI.Image>(); }

		[Fact]
		public void LessonThreeLimitedWindDialShowsTheMainWindsockUpwindAndTheMiniOneOnceBorneAway()
		{
			using (var run = ToLobby())
			{
				PressMenuButton(3);
				Assert.True(run.Until(() => Fsm.CurrentState is StateTutoStartLineSchool3, 40f));
				// close-hauled at 40 degrees: the main windsock, not the mini one
				run.Run(0.5f);
				Assert.InRange(Helm.Boat.Rotation.HeadingDegrees, 30f, 50f);
				Assert.True(Windsock("m_WindSockMain").enabled);
				Assert.False(Windsock("m_WindSockMini").enabled);

				// borne away past 112.5 degrees: the mini windsock instead
				Vector2 away = Helm.Position + 2000f * new Vector2(Mathf.Sin(150f * Mathf.Deg2Rad), Mathf.Cos(150f * Mathf.Deg2Rad));
				Assert.True(Sail(run, new Helm(away), () => Helm.Boat.Rotation.HeadingDegrees > 130f, 20f));
				run.Run(0.2f);
				// Another 0.2 seconds later the heading is still above 112.5, where the mini
				// windsock replaces the main one.
				Assert.True(Helm.Boat.Rotation.HeadingDegrees > 112.5f, Helm.Boat.Rotation.HeadingDegrees.ToString());
				Assert.False(Windsock("m_WindSockMain").enabled);
				Assert.True(Windsock("m_WindSockMini").enabled);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void SailStepsOfLessonFourPassOnlyOnceSpaceHasReallySetTheGennakerOutOrIn()
		{
			using (var run = ToLobby())
			{
				PressMenuButton(4);
				Assert.True(SkipTo(run, "StateTutoSpiOutSchool1"));
				var steps = Record();
				// gennaker out on the run, down the run through gate 2, in again on the reach to gate 3, then down to the finish
				var helm = new Helm(new Vector2(270f, 392f), new Vector2(386f, 449f), new Vector2(372.4f, 330f));
				ChangeSail(run, helm, true);
				Assert.True(Sail(run, helm, () => Fsm.CurrentState is StateTutoSpiInSchool1, 60f));
				// When the gennaker-in step starts, the gennaker set in the previous step is still
				// up.
				Assert.True(Helm.Boat.Sails.IsInGennaker);
				ChangeSail(run, helm, false);
				Assert.True(Sail(run, helm, () => Fsm.CurrentState is StateTutoSpiOutSchool2, 60f));

				// no sail change: the finish line fails the step, which starts again from its own position under jib
				Assert.True(Sail(run, helm, () => TutorialHightlightRedThumb.Instance.IsVisible, 60f));
				// A count of two for StateTutoSpiOutSchool2 means the step has been replayed.
				Assert.True(run.Until(() => steps.Count(n => n == "StateTutoSpiOutSchool2") == 2, 20f));
				// The replay starts from the step's own position, (372.4, 430.4), under jib.
				Assert.True(Vector2.Distance(new Vector2(372.4f, 430.4f), Helm.Position) < 3f);
				ChangeSail(run, helm, true);
				Assert.True(Sail(run, helm, () => Fsm.CurrentState is StateTutoEndSchool4, 60f));
				// StateTutoSpiOutSchool1 is absent because recording began while that step was
				// already running.
				Assert.Equal(new[] { "StateTutoLoading", "StateTutoBuoysSchool4_2", "StateTutoLoading", "StateTutoMessageSchool2_3", "StateTutoLoading", "StateTutoSpiInSchool1",
					"StateTutoLoading", "StateTutoBuoysSchool4_3", "StateTutoLoading", "StateTutoSpiOutSchool2", "StateTutoLoading", "StateTutoSpiOutSchool2",
					"StateTutoLoading", "StateTutoBuoysSchool4_4", "StateTutoLoading", "StateTutoEndSchool4" }, steps);
				Assert.Equal(1, TutorialManager.Instance.mission_finished_list[3]);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void LessonFiveVmgStepBeginsInAFreshSceneAndGateOneIsPassedFromItsOwnStart()
		{
			using (var run = ToLobby())
			{
				PressMenuButton(5);
				// the VMG step begins in the scene loaded afresh by the skip, then is skipped in turn
				Assert.True(SkipTo(run, "StateTutoBuoysSchool5_1"));
				var steps = Record();
				// After the skip the VMG step begins in a freshly loaded scene. Gate one is sailed
				// from its own start toward (430, 375).
				Assert.True(Sail(run, new Helm(new Vector2(430f, 375f)), () => Fsm.CurrentState is StateTutoVMGSchool2, 150f));
				Assert.Equal(new[] { "StateTutoLoading", "StateTutoVMGSchool2" }, steps);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void EndOfSchoolCanIsAskedOnceFromTheServerAndOpensTheRewardWindow()
		{
			using (var run = ToLobby())
			{
				string userId = Singleton<GameSparksManager>.Instance.playerDetails.UserId;
				// The player's scriptData holds the balance and schoolLevel that the later checks
				// read.
				var scriptData = (System.Collections.Generic.Dictionary<string, object>)GameSparksServer.FindPlayer(userId).BaseData["scriptData"];
				// The credits before the reward are the baseline for the 500 granted.
				long credits = System.Convert.ToInt64(((System.Collections.Generic.Dictionary<string, object>)scriptData["balance"])["credits"]);
				PressMenuButton(10);
				Assert.True(SkipTo(run, "StateTutoEndSchool10"));
				// Ending lesson 10 sets the flag that opens the reward window on the next loading.
				Assert.True(TutorialManager.Instance.onNextLoadingOpenOBRARENWindow);
				Scenes.PressTutorialButton("QuitButton");
				// The server's schoolLevel reaches 10 once the player is back in the lobby.
				Assert.True(run.Until(() => Scene == "Lobby" && System.Convert.ToInt32(scriptData["schoolLevel"]) == 10, 20f));

				// the school screen opens on the reward: the server gives the can once
				var screen = SchoolScreen();
				// Activating the school screen is what requests the reward.
				screen.gameObject.SetActive(true);
				var window = (GameObject)typeof(LobbyMissionManager).GetField("WindowWhenLastMissionFinished", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen);
				var lootBoxes = (GameObject)typeof(LobbyMissionManager).GetField("ElementLootBoxes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen);
				Assert.True(run.Until(() => window.activeSelf, 10f));
				Assert.True(lootBoxes.activeSelf);
				// The can content read back from the screen shows 500 credits won and a balance of
				// the baseline plus 500.
				var can = (global::Services.GameSparks.ResponseOpenCan)typeof(LobbyMissionManager).GetField("myCanContent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen);
				Assert.Equal(500, can.wins.NumCredits);
				Assert.Equal(credits + 500, can.balance.NumCredits);
				Assert.Equal(1, PlayerPrefs.GetInt("Unlocked_can_school"));
				// The open-window flag is cleared once the reward has been shown.
				Assert.False(TutorialManager.Instance.onNextLoadingOpenOBRARENWindow);

				// asked again (another device, no local flag): the server refuses, the window shows it as done
				PlayerPrefs.DeleteKey("Unlocked_can_school");
				window.SetActive(false);
				screen.OpenWindowFinished();
				Assert.True(run.Until(() => window.activeSelf, 10f));
				// The second time the window shows no loot boxes, and the server's credits stay at
				// the baseline plus 500.
				Assert.False(lootBoxes.activeSelf);
				Assert.Equal(credits + 500, System.Convert.ToInt64(((System.Collections.Generic.Dictionary<string, object>)scriptData["balance"])["credits"]));
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
