using System;
using System.Collections.Generic;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using Xunit;

namespace Tests.Physics
{
	public class WindTests
	{
		private const float MeanSpeed = 15;
		private const float SpeedAmplitude = 3;

		/// <summary>
		/// Local sinusoids only: each source's wind swings around the mean by at most the
		/// amplitude, travelling across z and changing in time.
		/// </summary>
		private static WindConfig VaryingWind(params float[] sourcesX)
		{
			var local = new List<WindConfig.Sinusoid>
			{
				new WindConfig.Sinusoid { PeriodMin = 60, PeriodMax = 120, WindSpeedCorr = 1, WindDirectionCorr = 1 },
			};
			return PhysicsConfigs.Wind(MeanSpeed, 0, new List<float>(sourcesX), local, SpeedAmplitude, 10);
		}

		[Fact]
		public void WindVariesInSpaceAndTimeAroundItsMean()
		{
			var wind = new Wind(VaryingWind(-200, 200));
			var samples = new[]
			{
				wind.Run(new Vector3D(-100, 0, 0), 10),
				wind.Run(new Vector3D(100, 0, 0), 10),
				wind.Run(new Vector3D(-100, 0, 150), 10),
				wind.Run(new Vector3D(-100, 0, 0), 40),
			};

			foreach (var sample in samples)
			{
				Assert.InRange(sample.Speed, MeanSpeed - SpeedAmplitude, MeanSpeed + SpeedAmplitude);
			}
			Assert.True(Math.Abs(samples[0].Speed - samples[1].Speed) > 0.05f, "across x");
			Assert.True(Math.Abs(samples[0].Speed - samples[2].Speed) > 0.05f, "across z");
			Assert.True(Math.Abs(samples[0].Speed - samples[3].Speed) > 0.05f, "in time");
			Assert.NotEqual(samples[0].Direction, samples[3].Direction);
		}

		[Fact]
		public void WindAtASourceIsThatSourcesWindWhateverTheConfigOrder()
		{
			// Source 0 sits at x = 200 in both winds. Listed after it, the source at -200 sorts
			// first, and the wind at 200 must still be source 0's, not the other one's.
			var alone = new Wind(VaryingWind(200));
			var unsorted = new Wind(VaryingWind(200, -200));
			for (float time = 0; time < 100; time += 25)
			{
				var expected = alone.Run(new Vector3D(200, 0, 0), time);
				var actual = unsorted.Run(new Vector3D(200, 0, 0), time);
				Assert.Equal(expected.Speed, actual.Speed, 3);
				Assert.Equal(expected.Direction, actual.Direction, 3);
			}
		}

		[Fact]
		public void BoatInAnothersWindShadowGetsLessWind()
		{
			// Wind from direction 0 blows toward -x, so the second boat sits 10 m downwind of the
			// first. Both sail at TWA 45.
			var config = PhysicsConfigs.Game(PhysicsConfigs.SteadyWind(20, 0));
			var simulation = new Simulation(new Wind(config.Wind), config);
			var boats = new Dictionary<int, BoatState>
			{
				{ 1, new BoatState(-45, new Vector3D(500, 0, 500)) },
				{ 2, new BoatState(-45, new Vector3D(490, 0, 500)) },
			};
			simulation.Run(boats, 0, PhysicsConfigs.StepMs);

			Assert.Equal(20, boats[1].Wind.TwsKnots, 3);
			Assert.Equal(20, boats[2].WindWithoutWindShadow.TwsKnots, 3);
			Assert.InRange(boats[2].Wind.TwsKnots, 15, 19.5f);
			Assert.Equal(boats[2].Wind.TwsKnots - 20, simulation.GetWindShadow(2).DeltaTws, 3);
		}
	}
}
