/*
 * Plays an observer room. The test sends the observer plugin's nicknames and one boat
 * modification, then three racers' states. It checks the names, the modifications, the hull
 * colours, the camera's choice of leader and how clicks move its focus. The config must be sent
 * before the states, and every boat must exist before the camera and click checks run.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;
using UnityEngine;
using Xunit;

namespace Tests.Race
{
	public class SpectatorTests
	{
		/// <summary>
		/// Holds the left button over a world point for one frame and releases it on the next, then
		/// steps one more frame before the caller asserts.
		/// </summary>
		static void Click(Vector3 world)
		{
			Vector3 screen = Camera.main.WorldToScreenPoint(world);
			Input.SimulateMouse(0, true, screen);
			EngineLoop.Step();
			Input.SimulateMouse(0, false, screen);
			EngineLoop.Step();
			EngineLoop.Step();
		}

		[Fact]
		public void ObserverFollowsTheRacersByTheirNicknamesAndSwitchesFocusOnClick()
		{
			using (var room = RaceRoom.Join(observe: true))
			{
				// With observe set and the default room name, the join goes to "observe_race-1",
				// served only by the "observer" plugin.
				Assert.Equal("observe_race-1", room.Server.Name);
				Assert.Equal(new[] { "observer" }, room.Server.Plugins);
				Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
				room.SendConfig(RaceRoom.Config(12f));

				// the observer plugin's nicknames and boat mods, then the racers' states
				PhotonServer.SendEventToClient((byte)EventCodes.NicknamesUpdate, new Dictionary<byte, object> { { 1, "Ann" }, { 2, "Ben" }, { 3, "Cid" } });
				var fast = new BoatModification(0, 4, 0, "white");
				// Key 2 is Ben's actor number; Ann and Cid get no modification.
				PhotonServer.SendEventToClient((byte)EventCodes.BoatModsUpdate, new Dictionary<byte, object> { { 2, fast.ToJson() } });
				// Ann at z 600 is nearest the windward mark at z 700 on leg 1, Ben is at z 400 and
				// Cid at z 300; the test expects Ann to be focused as leader.
				var ann = new RaceRoom.Boat(1, 500, 600, 45, 6) { UserState = UserStateIDs.Racing, Leg = 1 };
				var ben = new RaceRoom.Boat(2, 450, 400, 45, 6) { UserState = UserStateIDs.Racing, Leg = 1 };
				var cid = new RaceRoom.Boat(3, 550, 300, 45, 6) { UserState = UserStateIDs.Racing, Leg = 1 };
				room.SendStates(RaceStateIDs.Racing, -1, ann, ben, cid);
				var users = Singleton<UsersManager>.Instance;
				Assert.True(room.Run.Until(() => users.UsersCount == 3 && users.Users.All(u => u.BoatData.BoatObject != null), 5f));
				Assert.Equal(new[] { "Ann", "Ben", "Cid" }, users.Users.Select(u => u.Name).OrderBy(n => n));
				Assert.Null(users.LocalUser);
				room.Run.Run(1f);
				// The expected ratio is 1 plus 4 mod steps, 4 being the second argument of Ben's
				// modification; a step of 0.05 would give 1.2.
				Assert.Equal(1f + 4 * room.Gameplay.LevelConfig.Boat.Upgrade.BoatAdvSpeedUpwindModStep, Singleton<BoatStatesManager>.Instance.GetBoatModification(2).UpwindSpeedRatio, 4);
				Assert.Equal(1f, Singleton<BoatStatesManager>.Instance.GetBoatModification(3).UpwindSpeedRatio, 4);
				// Reads a racer's hull colour: Ben's modification makes it white, while Cid, with
				// none, shows mid grey.
				Color Hull(string name) { return users.Users.First(u => u.Name == name).BoatData.BoatObject.transform.Find("Model/Hull").GetComponent<Renderer>().material.color; }
				Assert.Equal(Color.white, Hull("Ben"));
				Assert.Equal(new Color(0.5f, 0.5f, 0.5f), Hull("Cid"));

				// the camera follows the leader
				var camera = Singleton<PlayerCameraController>.Instance;
				Assert.True(room.Run.Until(() => users.FocusedUser != null, 5f));
				Assert.Equal("Ann", users.FocusedUser.Name);
				Assert.Same(users.FocusedUser.BoatData.BoatObject.transform, camera.CurrentCameraTarget);

				// seen from above, a click on Ben's boat follows Ben; a click on a buoy looks at the buoy
				Camera.main.transform.position = new Vector3(500, 400, 450);
				// Looks straight down from 400 above (500, 450), so Ben's boat at (450, 400) is in
				// view for the click.
				Camera.main.transform.rotation = Quaternion.Euler(90, 0, 0);
				var benUser = users.Users.First(u => u.Name == "Ben");
				Click(benUser.BoatData.BoatObject.transform.position);
				Assert.Same(benUser, users.FocusedUser);
				Assert.Same(benUser.BoatData.BoatObject.transform, camera.CurrentCameraTarget);
				// close above Cid's boat, a click on its bow (too far from its centre to hover it) looks at the boat
				var cidBoat = users.Users.First(u => u.Name == "Cid").BoatData.BoatObject;
				// A point 2.8 units ahead of the boat's centre along its forward, with the camera
				// placed 10 above it.
				Vector3 bow = cidBoat.transform.position + cidBoat.BoatForward * 2.8f;
				Camera.main.transform.position = bow + new Vector3(0, 10, 0);
				Click(bow);
				Assert.Same(cidBoat.transform, camera.CurrentCameraTarget);
				// The third buoy; the camera goes 50 above it so the click lands on it.
				var mark = room.Gameplay.Buoys[2];
				Camera.main.transform.position = mark.transform.position + new Vector3(0, 50, 0);
				Click(mark.transform.position);
				Assert.Same(mark.transform, camera.CurrentCameraTarget);
				room.AssertNoExceptions();
			}
		}
	}
}
