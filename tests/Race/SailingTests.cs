using System.Collections.Generic;
using System.Linq;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;
using UnityEngine;
using Xunit;

namespace Tests.Race
{
	public class SailingTests
	{
		static float Twa(User user) { return user.BoatData.DisplayedState.Wind.TwaDegrees; }
		static float Heading(User user) { return user.BoatData.DisplayedState.Rotation.HeadingDegrees; }
		static Vector3 Position(User user) { return user.BoatData.DisplayedState.Advance.Position.ToUnityPosition(); }

		static void Touch(bool right)
		{
			Input.SimulateTouch(new Touch { fingerId = 3, position = new Vector2(right ? Screen.width * 5 / 6f : Screen.width / 6f, Screen.height / 2f), phase = TouchPhase.Stationary });
		}

		[Fact]
		public void InputsSteerTheLocalBoatPredictedAndReconciledWhileOthersSailOnInWindShadowsAndVmg()
		{
			using (var room = RaceRoom.Join())
			{
				int bob = room.AddRacer("Bob");
				Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
				room.SendConfig(RaceRoom.Config(12f));
				var users = Singleton<UsersManager>.Instance;
				Assert.True(room.Run.Until(() => users.UsersCount == 2 && users.Users.All(u => u.BoatData.BoatObject != null), 5f));
				var me = room.Local;
				var bobUser = users.GetUserById(bob);

				// Bob 15 m upwind of the local boat, both close-hauled to the north-east
				var mine = new RaceRoom.Boat(room.LocalId, 500, 300, 45, 6) { UserState = UserStateIDs.Racing, Leg = 1 };
				var his = new RaceRoom.Boat(bob, 500, 315, 45, 6) { UserState = UserStateIDs.Racing, Leg = 1 };
				room.SendStates(RaceStateIDs.Racing, -1, mine, his);
				room.Run.Run(0.2f);
				Assert.True(Vector3.Distance(new Vector3(500, 0, 300), Position(me)) < 0.5f);
				var boat = me.BoatData.BoatObject;
				Assert.True(Vector3.Distance(Position(me), boat.transform.position) < 0.01f);
				Assert.True(Vector3.Angle(new Vector3(1, 0, 1), boat.BoatForward) < 1f);

				// the wind shadow of the boat upwind
				Assert.InRange(me.BoatData.DisplayedState.Wind.TwsKnots, 5f, 11.9f);
				Assert.Equal(12f, me.BoatData.DisplayedState.WindWithoutWindShadow.TwsKnots, 2);
				Assert.Equal(12f, bobUser.BoatData.DisplayedState.Wind.TwsKnots, 2);

				// the other boat sails on from its last state
				Vector3 bobStart = bobUser.BoatData.BoatObject.transform.position;
				room.Run.Run(1f);
				Vector3 bobMoved = bobUser.BoatData.BoatObject.transform.position - bobStart;
				Assert.True(bobMoved.x > 1f && Mathf.Abs(bobMoved.x - bobMoved.z) < 0.1f, bobMoved.ToString());

				// steering right on the screen's right zone: the action goes to the room, the boat turns at once
				float heading = Heading(me);
				Touch(true);
				room.Run.Run(0.5f);
				Assert.True(OnScreenInput.Instance.IsRightDown);
				Assert.Equal((byte)XAxis.Right, room.LastSent(BoatAction.Fields.XAxis));
				Assert.True(Heading(me) > heading + 3f, Heading(me) + " after " + heading);

				// a server state arrives for the time half a round trip ago: the inputs since then are replayed on it
				PhotonNetwork.networkingPeer.IsSimulationEnabled = true;
				PhotonNetwork.networkingPeer.NetworkSimulationSettings.IncomingLag = 100;
				PhotonNetwork.networkingPeer.NetworkSimulationSettings.OutgoingLag = 100;
				mine = new RaceRoom.Boat(room.LocalId, 540, 340, 45, 6) { UserState = UserStateIDs.Racing, Leg = 1 };
				room.SendStates(RaceStateIDs.Racing, -1, mine, his);
				EngineLoop.Step();
				EngineLoop.Step();
				Assert.True(Vector3.Distance(new Vector3(540, 0, 340), Position(me)) < 1f, Position(me).ToString());
				Assert.InRange(Heading(me), 45.01f, 50f);
				Input.SimulateTouch();
				room.Run.Run(1f);
				Assert.Equal((byte)XAxis.None, room.LastSent(BoatAction.Fields.XAxis));

				// trim, sail change, auto tack and best VMG, each sent as the boat's action
				InputManager.Instance.TryToTrimSails(true);
				room.Run.Run(0.3f);
				Assert.Equal(true, room.LastSent(BoatAction.Fields.Trim));
				InputManager.Instance.TryToTrimSails(false);

				float twa = Twa(me);
				InputManager.Instance.TryToEnableAutoTack(true);
				room.Run.Run(0.3f);
				Assert.Equal(-Mathf.Round(twa), (float)room.LastSent(BoatAction.Fields.AngleTarget), 0);
				Assert.True(room.Run.Until(() => Mathf.Sign(Twa(me)) != Mathf.Sign(twa) && Mathf.Abs(Twa(me) + twa) < 3f, 15f), Twa(me) + " after " + twa);

				Singleton<NavigationHelpManager>.Instance.AddHelper(NavHelpType.AUTO_BEST_VMG);
				InputManager.Instance.TryToToggleAutoBestVMG();
				Assert.True(InputManager.Instance.AutoBestVMGEnabled);
				room.Run.Run(0.5f);
				float best = VMG.Instance.Best.TwaDegrees;
				Assert.InRange(Mathf.Abs(best), 30f, 60f);
				Assert.Equal(Mathf.Round(best), (float)room.LastSent(BoatAction.Fields.AngleTarget), 0);
				Assert.True(room.Run.Until(() => VMG.Instance.IsAtBest, 15f), Twa(me) + " for " + best);

				// the sail change is asked for; the boat shows the gennaker once the server's state has it
				bool changed = false;
				InputManager.Instance.onChangeSailType.AddListener(() => changed = true);
				InputManager.Instance.TryToChangeSail();
				room.Run.Run(0.3f);
				Assert.Equal(true, room.LastSent(BoatAction.Fields.SailSwitchToGennaker));
				Assert.False(me.BoatData.DisplayedState.Sails.IsInGennaker);
				mine.State = new BoatState(me.BoatData.DisplayedState);
				mine.State.Sails.IsInGennaker = mine.State.Action.SailSwitchToGennaker = true;
				room.SendStates(RaceStateIDs.Racing, -1, mine, his);
				Assert.True(room.Run.Until(() => changed, 10f));
				Assert.True(me.BoatData.DisplayedState.Sails.IsInGennaker);
				room.AssertNoExceptions();
			}
		}

		/// <summary>The sea's texture is pinned to the world: its offset follows the plane across the water, x and z.</summary>
		[Fact]
		public void TheSeaTextureOffsetFollowsThePlaneAlongXAndZ()
		{
			EngineLoop.Reset();
			var sea = new GameObject("Sea", typeof(MeshRenderer));
			sea.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
			sea.AddComponent<OffsetMatWithWorldSpace>();
			sea.transform.position = new Vector3(10f, 5f, 20f);
			EngineLoop.Step();
			Vector2 offset = sea.GetComponent<MeshRenderer>().material.mainTextureOffset;
			EngineLoop.Reset();
			Assert.Equal(1f, offset.x, 4);
			Assert.Equal(2f, offset.y, 4);
		}

		/// <summary>Joins, sets the course up with this config and puts the local boat in the race state given.</summary>
		static RaceRoom Sail(GameConfig config, RaceStateIDs raceState, RaceRoom.Boat mine)
		{
			var room = RaceRoom.Join();
			Assert.True(room.Run.Until(() => room.Raised(EventCodes.RequestLevelConfigXML).Count > 0, 5f));
			room.SendConfig(config);
			Assert.True(room.Run.Until(() => room.Local != null && room.Local.BoatData.BoatObject != null, 5f));
			mine.Actor = room.LocalId;
			room.SendStates(raceState, -1, mine);
			room.Run.Run(0.1f);
			return room;
		}

		[Fact]
		public void TimeToLinePredictionSamplesTheWindWhereTheBoatIs()
		{
			// a wind stronger at x 480 than at x 60: the prediction for a boat at (480, 60) must not read it at (60, 480)
			var config = RaceRoom.Config();
			var oscillation = new List<WindConfig.Sinusoid> { new WindConfig.Sinusoid { PeriodMin = 100000, PeriodMax = 200000, WindSpeedCorr = 1 } };
			config.Wind = Tests.Physics.PhysicsConfigs.Wind(12, 0, new List<float> { -300, 0, 300 }, oscillation, 8, 0);
			var wind = new Wind(config.Wind);
			Assert.True(wind.Run(new Vector3D(480, 0, 60), 10).Speed - wind.Run(new Vector3D(60, 0, 480), 10).Speed > 5f);

			using (var room = Sail(config, RaceStateIDs.OneMinute, new RaceRoom.Boat(0, 480, 60, 30, 7) { Leg = 0 }))
			{
				var boat = room.Local.BoatData.BoatObject;
				float predicted = Singleton<BoatStatesManager>.Instance.Simulation.RunPredictionTimeToLine(Singleton<BoatStatesManager>.Instance.RoomTimeMs);
				float start = Time.time;
				Assert.True(room.Run.Until(() => (boat.transform.position + boat.BoatMostForwardPoint * 1.05f).z >= 100f, 30f));
				Assert.Equal(Time.time - start, predicted, 0.2f);
				room.AssertNoExceptions();
			}
		}

		[Fact]
		public void BestVmgAndThePolarChartUseTheSailTheBoatCarries()
		{
			// a boat without gennaker running downwind: its best VMG comes from the jib
			var config = RaceRoom.Config();
			config.Boat.Sails.HasGennaker = false;
			using (var room = Sail(config, RaceStateIDs.Racing, new RaceRoom.Boat(0, 500, 600, 150, 6) { UserState = UserStateIDs.Racing, Leg = 2 }))
			{
				room.Run.Run(0.5f);
				var vmg = VMG.Instance;
				float tws = room.Local.BoatData.DisplayedState.Wind.TwsKnots;
				float jibBest = vmg.GetBestVmgTwa(config.Boat, tws, WindLegType.Downwind);
				Assert.InRange(jibBest, 91f, 179f);
				Assert.Equal(WindLegType.Downwind, vmg.Best.WindLegType);
				Assert.Equal(jibBest, Mathf.Abs(vmg.Best.TwaDegrees), 0);
				Assert.Equal(vmg.GetVmgSpeed(jibBest, config.Boat, tws, false), vmg.Best.SpeedKnots, 2);

				// the polar chart: the jib's polar and best upwind angle on the upwind lines, the gennaker's downwind
				var chart = Scenes.Blank<PolarGenerator>("PolarGenerator");
				var slider = chart.GetComponentInChildren<UnityEngine.UI.Slider>(true);
				Scenes.Set(slider, "m_MaxValue", 40f);
				chart.Toggle();
				var lines = chart.GetComponentsInChildren<LineRenderer>(true).ToDictionary(l => l.name);
				var simulation = Singleton<BoatStatesManager>.Instance.Simulation;
				float[] jib = simulation.GetPolar(config.Boat, 20, false), gennaker = simulation.GetPolar(config.Boat, 20, true);
				Assert.Equal(jib[60] / 30f * 20f, lines["polarUpLineRenderer"].GetPosition(60).magnitude, 3);
				Assert.Equal(gennaker[150] / 30f * 20f, lines["polarDownLineRenderer"].GetPosition(150).magnitude, 3);
				float upBest = Mathf.Round(vmg.GetBestVmgTwa(config.Boat, 20, WindLegType.Upwind));
				Assert.Equal(upBest, Vector3.Angle(Vector3.up, lines["polarBestUpLineRenderer"].GetPosition(1)), 0);
				room.AssertNoExceptions();
			}
		}
	}
}
