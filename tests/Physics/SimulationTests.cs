using System;
using System.Collections.Generic;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using Xunit;

namespace Tests.Physics
{
	/// <summary>
	/// Simulation.Run with a GameConfig and a Wind, stepping boats through BoatEngine and Boundary.
	/// TWA is TWD minus heading, and a heading h moves the boat along (cos h, sin h) on (x, z).
	/// </summary>
	public class SimulationTests
	{
		private readonly GameConfig m_config;
		private readonly Simulation m_simulation;
		private long m_roomTimeMs;

		public SimulationTests()
		{
			// Wind of 20 kn, the J70 polars' reference speed, from direction 0.
			m_config = PhysicsConfigs.Game(PhysicsConfigs.SteadyWind(20, 0));
			m_simulation = new Simulation(new Wind(m_config.Wind), m_config);
		}

		private BoatState Sail(BoatState boat, float seconds)
		{
			PhysicsConfigs.Run(m_simulation, new Dictionary<int, BoatState> { { 1, boat } }, ref m_roomTimeMs, seconds);
			return boat;
		}

		[Fact]
		public void BoatReachesItsPolarSpeedAndSailsAlongItsHeading()
		{
			var start = new Vector3D(500, 0, 500);
			var boat = Sail(new BoatState(-60, start), 60);

			float polarSpeed = m_simulation.GetPolar(m_config.Boat, 20, false)[60];
			Assert.True(polarSpeed > 5);
			Assert.Equal(20, boat.Wind.TwsKnots, 3);
			Assert.Equal(60, boat.Wind.TwaDegrees, 3);
			Assert.Equal(polarSpeed, boat.Advance.SpeedKnots, 2);

			var moved = boat.Advance.Position - start;
			Assert.True(moved.Length() > 150);
			Assert.Equal(-60, Math.Atan2(moved.z, moved.x) * 180 / Math.PI, 0);
		}

		[Fact]
		public void BoatTurnsToAHeadingTargetAndStops()
		{
			var boat = Sail(new BoatState(-60, new Vector3D(500, 0, 500)), 10);
			boat.Action.AngleTarget = -100;
			boat.Action.IsAngleTargetHeading = true;
			Sail(boat, 15);

			Assert.Equal(-100, boat.Rotation.HeadingDegrees, 3);
			Assert.Equal(100, boat.Wind.TwaDegrees, 3);
			Assert.Equal(0, boat.Rotation.Speed);
			Assert.Equal(BoatState.TargetAngleData.ActiveStatus.Idle, boat.TargetAngle.Status);
			Assert.True(float.IsNaN(boat.Action.AngleTarget));
		}

		[Fact]
		public void BoatTacksThroughTheWindToTheOppositeTwa()
		{
			var boat = Sail(new BoatState(-45, new Vector3D(500, 0, 500)), 20);
			Assert.False(boat.Wind.IsOnPortTack);
			boat.Action.AngleTarget = -45;
			Sail(boat, 20);

			Assert.True(boat.Wind.IsOnPortTack);
			Assert.Equal(-45, boat.Wind.TwaDegrees, 3);
			Assert.Equal(45, boat.Rotation.HeadingDegrees, 3);
			Assert.True(boat.Advance.SpeedKnots > 1);
		}

		[Fact]
		public void BoatLeavingTheCourseIsTurnedBack()
		{
			// Wind from 90, so heading 0 (toward the x edge) is a reach.
			var config = PhysicsConfigs.Game(PhysicsConfigs.SteadyWind(20, 90));
			var simulation = new Simulation(new Wind(config.Wind), config);
			var boat = new BoatState(0, new Vector3D(PhysicsConfigs.CourseSize - 10, 0, 500));
			PhysicsConfigs.Run(simulation, new Dictionary<int, BoatState> { { 1, boat } }, ref m_roomTimeMs, 30);

			Assert.Equal(180, Math.Abs(boat.Rotation.HeadingDegrees), 3);
			Assert.InRange(boat.Advance.Position.x, 0, PhysicsConfigs.CourseSize - 10);
		}
	}
}
