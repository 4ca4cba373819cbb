/*
 * Plays whole race set-ups against a RaceRoom. Each test joins a room, waits until the client
 * requests the level config, sends a config, then acts as the server and checks the client's
 * gameplay state, HUD and scene. The first test follows one race from course set-up through the
 * introduction and every race state, the second has the server kick the player back to the lobby,
 * and the third builds a leave popup opened by two buttons. HudButton makes the plain UI buttons
 * the tests click.
 */
using System.Linq;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;
using Tests.Support;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests.Race
{
	public class RaceSetupTests
	{
		/// <summary>A button in the HUD calling the given action when tapped.</summary>
		static Button HudButton(string name, Transform parent, UnityAction onClick)
		{
			var button = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
			button.transform.SetParent(parent, false);
			button.onClick.AddListener(onClick);
			return button;
		}

		[Fact]
		public void LevelConfigSetsUpTheCourseAndTheRaceStatesRunWithTheirCountdown()
		{
			// Disposing the room ends the game run even when an assertion fails inside.
			using (var room = RaceRoom.Join())
			{
				// The nickname carries the country after the semicolon: the boat is named for
				// "Bob" and the user's Country becomes "FR".
				int bob = room.AddRacer("Bob;FR");
				Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
				room.SendConfig(RaceRoom.Config(12f));
				var gameplay = room.Gameplay;
				Assert.True(gameplay.IsInit);

				// legs: types from the wind, lengths along the wind, distance left after each leg
				Assert.Equal(new[] { WindLegType.Upwind, WindLegType.Downwind, WindLegType.Upwind }, gameplay.Legs.Select(l => l.type));
				// From Config: start line z 100 to windward mark z 700 is 600, back down to the
				// gate at z 200 is 500, and up to the finish at z 400 is 200.
				Assert.Equal(new[] { 600f, 500f, 200f }, gameplay.Legs.Select(l => Mathf.Round(l.length)));
				// Distance left after leg 0 is 500 + 200 = 700; index -1, before any leg, adds the
				// first leg's 600 for 1300.
				Assert.Equal(700f, gameplay.GetRemainingDistanceToRaceEnd(0), 1);
				Assert.Equal(1300f, gameplay.GetRemainingDistanceToRaceEnd(-1), 1);
				// Leg 1 ends at the gate, the midpoint of its buoys at x 480 and 520.
				Assert.Equal(new Vector3(500, 0, 200), gameplay.GetLegAvgEndPos(1));

				// buoys and start line
				Assert.Equal(7, gameplay.Buoys.Count);
				// Config y 900 shows up as z 100 and y 300 as z 700, so Unity z is the course size
				// minus y.
				Assert.Equal(new Vector3(480, 0, 100), gameplay.Buoys[0].transform.position);
				Assert.Equal(new Vector3(500, 0, 700), gameplay.Buoys[2].transform.position);
				// Only the two beacons typed "start" become start buoys.
				Assert.Equal(new[] { true, true, false, false, false, false, false }, gameplay.Buoys.Select(b => b.IsStart));
				var startLine = Object.FindObjectOfType<StartLine>();
				Assert.Equal(new Vector3(500, 0, 100), startLine.transform.position);
				// 5 m past the line still counts as on it; 30 m does not.
				Assert.True(gameplay.IsOnStartLine(new Vector3(500, 0, 105)) && !gameplay.IsOnStartLine(new Vector3(500, 0, 130)));

				// the introduction's track: each waypoint on its leg, from before the start to past the finish
				var track = gameplay.GetRaceTrack();
				Assert.Equal(new[] { 0, 0, 1, 1, 2 }, track.waypoints.Select(w => w.legIndex));
				// The first waypoint is 30 m before the start line, at z 70.
				Assert.Equal(new Vector3(500, 0, 70), track.waypoints[0].worldPos);

				// wind
				var wind = Singleton<WindManager>.Instance.Wind.Run(new Vector3D(300, 0, 300), 10f);
				Assert.Equal(12f, wind.Speed, 2);

				// a boat per racer, the country taken off the nickname
				Assert.True(room.Run.Until(() => GameObject.Find("Boat_" + bob + "_Bob") != null && GameObject.Find("Boat_" + room.LocalId + "_Guest1") != null, 5f));
				var bobUser = Singleton<UsersManager>.Instance.GetUserById(bob);
				Assert.Equal("FR", bobUser.Country);
				Assert.Same(bobUser, bobUser.BoatData.BoatObject.User);

				// before the start, the introduction's arrow runs along the track and the camera follows it
				var intro = Object.FindObjectOfType<IntroductionCamera>();
				var camera = Singleton<PlayerCameraController>.Instance;
				Assert.True(room.Run.Until(() => intro.IsIntroductionRunning, 3f));
				Assert.Same(intro.ArrowTransform, camera.CurrentCameraTarget);
				Vector3 arrowStart = intro.ArrowTransform.position;
				room.Run.Run(1f);
				Assert.True(intro.ArrowTransform.position.z > arrowStart.z + 50f);

				// race states and their countdown on the race clock
				var clock = Object.FindObjectOfType<ElapsedTimePanel>();
				int changes = 0;
				gameplay.OnRaceStateChanged += () => changes++;
				var boats = new[] { new RaceRoom.Boat(room.LocalId, 500, 80), new RaceRoom.Boat(bob, 510, 80) };
				room.SendStates(RaceStateIDs.Pending, -1, boats);
				room.Run.Run(0.5f);
				Assert.Equal(RaceStateIDs.Pending, gameplay.RaceState);
				room.SendStates(RaceStateIDs.Warning, 240000, boats);
				room.Run.Run(2.5f);
				Assert.Equal(RaceStateIDs.Warning, gameplay.RaceState);
				// 240 s of warning less the 2.5 s run gives 237.5 s left.
				Assert.Equal(237.5f, gameplay.RaceStateTimeOutSeconds, 0);
				Assert.Equal("-04:58", clock.FormattedText);
				room.SendStates(RaceStateIDs.OneMinute, 60000, boats);
				room.Run.Run(1.5f);
				// 60 s less 1.5 s leaves 58.5 s, shown as -00:59.
				Assert.Equal("-00:59", clock.FormattedText);
				// The first Racing update fixes the race start time in SendStates; the clock
				// counts up from it to 00:03 after 3.5 s.
				room.SendStates(RaceStateIDs.Racing, -1, boats);
				room.Run.Run(3.5f);
				Assert.Equal(RaceStateIDs.Racing, gameplay.RaceState);
				Assert.False(intro.IsIntroductionRunning);
				Assert.Same(room.Local.BoatData.BoatObject.transform, camera.CurrentCameraTarget);
				Assert.Equal("00:03", clock.FormattedText);
				room.SendStates(RaceStateIDs.Finished, -1, boats);
				room.Run.Run(0.5f);
				Assert.Equal(RaceStateIDs.Finished, gameplay.RaceState);
				Assert.Equal(4, changes);
				room.AssertNoExceptions();
			}
		}

		[Fact]
		public void KickedByTheServerTheRacerIsBackInPort()
		{
			using (var room = RaceRoom.Join())
			{
				Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
				room.SendConfig(RaceRoom.Config());
				// KickStart carries no content; the kick alone must take the client out of the
				// room and back to the lobby.
				PhotonServer.SendEventToClient((byte)EventCodes.KickStart, null);
				Assert.True(room.Run.Until(() => Singleton<GameManager>.Instance.SceneController.IsInLobbyScene, 10f));
				Assert.False(PhotonNetwork.inRoom);
				room.AssertNoExceptions();
			}
		}

		[Fact]
		public void TheLeavePopupRunsOnlyTheActionsOfTheButtonThatOpenedItLast()
		{
			using (var room = RaceRoom.Join())
			{
				Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
				room.SendConfig(RaceRoom.Config());

				// the HUD's leave popup, hidden, its stay button calling it as the prefab does
				var hud = GameObject.Find("HUD").transform;
				var popup = Scenes.Blank<LeaveRegattaPopup>("LeaveRegattaPopup", hud);
				var popupRoot = Ui.Get<GameObject>(popup, "rootObject");
				var stay = HudButton("StayButton", popupRoot.transform, popup.InvokeOnStayListeners);
				// The root is hidden and m_isAutoInit is set before the object is activated, when
				// Unity runs its Awake and OnEnable, so both are in place when those run.
				popupRoot.SetActive(false);
				Scenes.Set(popup, "m_isAutoInit", true);
				popup.gameObject.SetActive(true);

				// two buttons open it, each with its own proxy and stay actions
				int stayedA = 0, stayedB = 0;
				var proxyA = Scenes.Blank<LeaveRegattaPopupProxy>("LeaveProxyA", hud);
				Ui.Get<UnityEvent>(proxyA, "OnStayClickExtraActions").AddListener(() => stayedA++);
				var proxyB = Scenes.Blank<LeaveRegattaPopupProxy>("LeaveProxyB", hud);
				Ui.Get<UnityEvent>(proxyB, "OnStayClickExtraActions").AddListener(() => stayedB++);
				var openA = HudButton("LeaveButtonA", hud, proxyA.ShowDialog);
				var openB = HudButton("LeaveButtonB", hud, proxyB.ShowDialog);

				// A opens the popup, then B opens it again before stay is clicked; only B's stay
				// action runs, once.
				Ui.Click(openA);
				Assert.True(popup.Visible);
				Ui.Click(openB);
				Ui.Click(stay);
				Assert.Equal(new[] { 0, 1 }, new[] { stayedA, stayedB });
				room.AssertNoExceptions();
			}
		}
	}
}
