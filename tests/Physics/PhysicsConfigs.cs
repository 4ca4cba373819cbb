using System.Collections.Generic;
using AlvaRen.Common;
using AlvaRen.Common.Config;

namespace Tests.Physics
{
	/// <summary>
	/// Race configs built the way the level XML fills them: J70 boat defaults, a square course and
	/// a wind from WindConfig.
	/// </summary>
	internal static class PhysicsConfigs
	{
		public const int CourseSize = 1000;
		public const long StepMs = 33;

		/// <summary>
		/// One wind source and no sinusoid, so the wind is the same everywhere and at all times.
		/// </summary>
		public static WindConfig SteadyWind(float speed, float direction)
		{
			return Wind(speed, direction, new List<float> { 0 }, new List<WindConfig.Sinusoid>(), 0, 0);
		}

		public static WindConfig Wind(float speed, float direction, List<float> sourcesX, List<WindConfig.Sinusoid> local, float dTws, float dTwd)
		{
			return new WindConfig
			{
				Seed = 7,
				WindSpeedMean = speed,
				WindDirectionMean = direction,
				PeriodRatio = 1,
				OffsetsX = sourcesX,
				Amplitudes = new List<WindConfig.Amplitude> { new WindConfig.Amplitude { WindSpeed = speed, DWindSpeed = dTws, DWindDirection = dTwd } },
				WindOscillations = new WindConfig.Oscillations { Local = local, Mean = new List<WindConfig.Sinusoid>() },
				WindShadow = new WindConfig.Shadow { ScaleFactor = 1, DropOffRate = 1, AngleCutOff = 30, AngleSpread = 30, ConeSize = 1 },
			};
		}

		public static GameConfig Game(WindConfig wind)
		{
			return new GameConfig
			{
				Boat = new BoatConfig(),
				Course = new CourseConfig { Size = CourseSize },
				Wind = wind,
				Rule = new RuleConfig(),
			};
		}

		/// <summary>
		/// Steps the room as BoatStatesManager does, one engine step at a time.
		/// </summary>
		public static void Run(Simulation simulation, IDictionary<int, BoatState> boats, ref long roomTimeMs, float seconds)
		{
			for (long endMs = roomTimeMs + (long)(seconds * 1000); roomTimeMs < endMs; roomTimeMs += StepMs)
			{
				simulation.Run(boats, roomTimeMs, StepMs);
			}
		}
	}
}
