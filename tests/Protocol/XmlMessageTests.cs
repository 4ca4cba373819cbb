/*
 * Round-trips a game config, a race summary and a personal summary through their serializers. Each
 * test builds a value, serializes it and reads it back with the same serializer, then asserts
 * field by field. The checks cover three things: fields that were set come back, fields left alone
 * keep their defaults, and values derived on read, such as the half-scale boat outline, are
 * rebuilt.
 */
using System.Collections.Generic;
using AlvaRen.Common.Config;
using AlvaRen.Common.Protocol;
using AlvaRen.Common.Serialization;
using Xunit;

namespace Tests.Protocol
{
	/// <summary>
	/// Level config (event 113) and summaries (114, 115): UTF-16 XML, zipped, under key 0.
	/// </summary>
	public class XmlMessageTests
	{
		/// <summary>
		/// Serializes and reads back with one serializer instance, so nothing but the produced
		/// bytes passes between the two calls.
		/// </summary>
		private static GameConfig SendConfig(GameConfig config)
		{
			var serializer = new GameConfigSerializer();
			return serializer.Deserialize(serializer.Serialize(config));
		}

		/// <summary>
		/// Sets a few fields in every config section, one point on each outline side and one start
		/// beacon, so each part of the XML carries at least one value.
		/// </summary>
		private static GameConfig MakeConfig()
		{
			var config = new GameConfig
			{
				Challenge = new ChallengeConfig { ID = "266", CountDownSec = 30 },
				Boat = new BoatConfig(),
				Course = new CourseConfig { Name = "Bay", Size = 800, Laps = 2 },
				Wind = new WindConfig { Seed = 5, WindSpeedMean = 14, OffsetsX = new List<float> { -100, 100 } },
				Rule = new RuleConfig { MaxNumberOfPenalties = 3 },
				Room = new RoomConfig { MaxPlayersCount = 8 },
				Server = new ServerConfig { BoatStateUpdateIntervalMs = 100 },
			};
			config.Boat.General.Name = "Test boat";
			config.Boat.Outline.PointsUpwind.Add(new XmlVector2D { x = 2, y = 4 });
			config.Boat.Outline.PointsDownwind.Add(new XmlVector2D { x = -2, y = 6 });
			config.Course.Beacons.Add(new CourseConfig.Beacon { ID = 1, Type = "start", Position = new XmlVector2D { x = 200, y = 380 } });
			return config;
		}

		[Fact]
		public void GameConfigSurvivesXmlAndZip()
		{
			var got = SendConfig(MakeConfig());

			Assert.Equal("266", got.Challenge.ID);
			Assert.Equal(30, got.Challenge.CountDownSec);
			Assert.Equal("Test boat", got.Boat.General.Name);
			// The config never touches the jib's VPP table, so its first entry must come back
			// equal to the one a new BoatConfig starts with.
			Assert.Equal(new BoatConfig().Sails.Jib.Vpps[0].SpeedKnotsOverTwaDegrees, got.Boat.Sails.Jib.Vpps[0].SpeedKnotsOverTwaDegrees);
			Assert.Equal("Bay", got.Course.Name);
			Assert.Equal(800, got.Course.Size);
			Assert.Equal(380, got.Course.Beacons[0].Position.y);
			Assert.Equal(5, got.Wind.Seed);
			// xUnit compares the lists element by element, so both offsets and their order must
			// survive.
			Assert.Equal(new List<float> { -100, 100 }, got.Wind.OffsetsX);
			Assert.Equal(3, got.Rule.MaxNumberOfPenalties);
			Assert.Equal(8, got.Room.MaxPlayersCount);
			Assert.Equal(100, got.Server.BoatStateUpdateIntervalMs);

			// The XML outline is scaled by 0.5.
			var outline = got.Boat.Outline;
			Assert.Single(outline.PointsUpwindScaled);
			// The upwind point (2, 4) halves to (1, 2); the downwind point (-2, 6) gives y 3.
			Assert.Equal(1, outline.PointsUpwindScaled[0].x);
			Assert.Equal(2, outline.PointsUpwindScaled[0].y);
			Assert.Single(outline.PointsDownwindScaled);
			Assert.Equal(3, outline.PointsDownwindScaled[0].y);

			// R15's time window, not in the XML, keeps its default.
			Assert.Equal(1000, got.Rule.PriorityRules.R15.TimeWindowMs);
		}

		[Fact]
		public void RaceAndPersonalSummariesSurviveXmlAndZip()
		{
			var race = new RaceSummary
			{
				ActorRankings = new[]
				{
					new RaceSummary.ActorRanking { ActorID = 3, Status = RaceSummary.ActorRanking.STATUS_FINISHED, Ranks = "4,2,1", FinishedRoomTimeMs = 754321, EloPoints = 1210.5f },
					new RaceSummary.ActorRanking { ActorID = 5, Status = RaceSummary.ActorRanking.STATUS_DISQUALIFIED, Ranks = "1,3,2" },
				},
				Statistics = new RaceSummary.RaceStatistics { MostPenalties = 2, BestMaxSpeedKnots = 9.5f },
			};
			// Puts actor 5, the disqualified one, in the best-max-speed slot; the assertion below
			// reads that slot back by the same index.
			race.Statistics.PlayerIds[RaceSummary.RaceStatistics.BEST_MAX_SPEED_PLAYER_INDEX] = 5;
			var personal = new PersonalSummary { TotalDistanceNumNauticalMiles = 1.75f, NumberOfTacks = 6, CreditsEarned = 40, SlotCanId = "can-1", Elo = 1210.5 };

			var raceSerializer = new RaceSummarySerializer();
			var gotRace = raceSerializer.Deserialize(raceSerializer.Serialize(race));
			var personalSerializer = new PersonalSummarySerializer();
			var gotPersonal = personalSerializer.Deserialize(personalSerializer.Serialize(personal));

			Assert.Equal(2, gotRace.ActorRankings.Length);
			var winner = gotRace.GetActorRankingById(3);
			Assert.Equal(RaceSummary.ActorRanking.STATUS_FINISHED, winner.Status);
			// Ranks "4,2,1" must come back as final rank 1.
			Assert.Equal(1, winner.GetFinalRank());
			Assert.Equal(754321, winner.FinishedRoomTimeMs);
			Assert.True(winner.IsUpToDate());
			Assert.Equal(RaceSummary.ActorRanking.STATUS_DISQUALIFIED, gotRace.GetActorRankingById(5).Status);
			// Finished actor 3 reads as up to date and disqualified actor 5 does not; both results
			// are pinned after the round trip.
			Assert.False(gotRace.GetActorRankingById(5).IsUpToDate());
			Assert.Equal(2, gotRace.Statistics.MostPenalties);
			Assert.Equal(5, gotRace.Statistics.PlayerIds[RaceSummary.RaceStatistics.BEST_MAX_SPEED_PLAYER_INDEX]);

			Assert.Equal(1.75f, gotPersonal.TotalDistanceNumNauticalMiles);
			Assert.Equal(6, gotPersonal.NumberOfTacks);
			Assert.Equal(40, gotPersonal.CreditsEarned);
			Assert.Equal("can-1", gotPersonal.SlotCanId);
			Assert.Equal(1210.5, gotPersonal.Elo);
			// SlotId is never set, so -1 is what an unset value reads as after the trip.
			Assert.Equal(-1, gotPersonal.SlotId);
		}
	}
}
