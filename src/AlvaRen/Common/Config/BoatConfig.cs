/*
 * Holds one boat's tuning values as a tree of nested setup objects. The tree can be read from and
 * written to XML by XmlSerializer, filled from a matching GSBoatConfig tree, or printed as
 * JSON-style text. Each nested setup starts from field initializers that supply defaults. Its
 * GSBoatConfig constructor overwrites those defaults field by field, and leaves them in place when
 * handed null. The root constructor builds General before Outline because the outline's scaled
 * points depend on General.VisualScaling, and ToJson splices each section's ToString text into one
 * object in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using AlvaRen.Common.Config;

namespace AlvaRen.Common.Config
{
	/// <summary>
	/// Root of the configuration. Every section field is created by its initializer, so a freshly
	/// constructed BoatConfig never has a null section, and an XML element missing from a file
	/// leaves that section at its defaults.
	/// </summary>
	[Serializable]
	public class BoatConfig
	{
		[XmlElement("general")]
		public GeneralSetup General = new GeneralSetup();

		[XmlElement("outline")]
		public OutlineSetup Outline = new OutlineSetup();

		[XmlElement("sails")]
		public SailsSetup Sails = new SailsSetup();

		[XmlElement("penalty")]
		public PenaltySetup Penalty = new PenaltySetup();

		[XmlElement("trim")]
		public TrimSetup Trim = new TrimSetup();

		[XmlElement("rotation")]
		public RotationSetup Rotation = new RotationSetup();

		[XmlElement("advance")]
		public AdvanceSetup Advance = new AdvanceSetup();

		[XmlElement("drift")]
		public DriftSetup Drift = new DriftSetup();

		[XmlElement("fly")]
		public FlySetup Fly = new FlySetup();

		[XmlElement("upgrade")]
		public UpgradeSetup Upgrade = new UpgradeSetup();

		/// <summary>
		/// XmlSerializer requires a public parameterless constructor to deserialize this type. Here
		/// every section keeps its initializer defaults.
		/// </summary>
		public BoatConfig()
		{
			// no-op
		}

		/// <summary>
		/// Builds each section from the matching GS section. A null gs returns at once, which gives
		/// the same result as the parameterless constructor. Each section constructor handles a
		/// null GS section the same way, by keeping its own defaults.
		/// </summary>
		public BoatConfig(GSBoatConfig gs)
		{
			if (gs == null)
				return;

			// General must be built before Outline because the next line reads its VisualScaling.
			// If the two lines were swapped, the outline would be scaled by the initializer
			// General's 0.5 instead of the copied value.
			General = new GeneralSetup(gs.General);
			Outline = new OutlineSetup(gs.Outline, General.VisualScaling);
			Sails = new SailsSetup(gs.Sails);
			Penalty = new PenaltySetup(gs.Penalty);
			Trim = new TrimSetup(gs.Trim);
			Rotation = new RotationSetup(gs.Rotation);
			Advance = new AdvanceSetup(gs.Advance);
			Drift = new DriftSetup(gs.Drift);
			Fly = new FlySetup(gs.Fly);
			Upgrade = new UpgradeSetup(gs.Upgrade);
		}

		/// <summary>
		/// Builds the text by hand rather than with a serializer. Each section's ToString must
		/// already return a complete braced object. The ", " separator follows every entry except
		/// the last one (upgrade), so the object ends without a dangling comma.
		/// </summary>
		public string ToJson()
		{
			var json = new StringBuilder("{ ");
			json.AppendFormat("\"general\" : {0}, ", General.ToString());
			json.AppendFormat("\"outline\" : {0}, ", Outline.ToString());
			json.AppendFormat("\"sails\" : {0}, ", Sails.ToString());
			json.AppendFormat("\"penalty\" : {0}, ", Penalty.ToString());
			json.AppendFormat("\"trim\" : {0}, ", Trim.ToString());
			json.AppendFormat("\"rotation\" : {0}, ", Rotation.ToString());
			json.AppendFormat("\"advance\" : {0}, ", Advance.ToString());
			json.AppendFormat("\"drift\" : {0}, ", Drift.ToString());
			json.AppendFormat("\"fly\" : {0}, ", Fly.ToString());
			json.AppendFormat("\"upgrade\" : {0}", Upgrade.ToString());
			return json.Append(" }").ToString();
		}

		/// <summary>
		/// Returns ToJson's text, so logging or formatting a BoatConfig prints every section.
		/// </summary>
		public override string ToString()
		{
			return ToJson();
		}

		/// <summary>
		/// General sizes and identifiers. VisualScaling is the factor that links the real hull
		/// length to the drawn hull length and, through the root constructor, to the outline's
		/// scaled points.
		/// </summary>
		[Serializable]
		public class GeneralSetup
		{
			[XmlElement("engineStepMs")]
			public long EngineStepMs = 33L;

            [XmlElement("boatId")]
            public int BoatId = 50;

			[XmlElement("name")]
			public string Name = "J70";

			[XmlElement("hullLengthMeters")]
			public float HullLengthMeters = 6.24f;

			[XmlElement("hullWidthMeters")]
			public float HullWidthMeters = 2.25f;

			[XmlElement("visualScaling")]
			public float VisualScaling = 0.5f;

			[XmlElement("unityTag")]
			public string UnityTag = "j70";

			[XmlElement("unityPrefabName")]
			public string UnityPrefabName = "j70";

			[XmlElement("sternMaxPercent")]
			public float SternMaxPercent = 0.12f;

            [XmlElement("matchRaceCourseId")]
            public int MatchRaceCourseId = 12;

			/// <summary>
			/// XmlSerializer needs this parameterless constructor; all fields keep the initializer
			/// defaults above.
			/// </summary>
			public GeneralSetup()
			{
				// no-op
			}

			/// <summary>
			/// Copies all ten fields from the GS section. On null, every initializer default above
			/// stays.
			/// </summary>
			public GeneralSetup (GSBoatConfig.GeneralSetup general)
			{
				if (general == null)
					return;
				
				EngineStepMs = general.EngineStepMs;
                BoatId = general.BoatId;
                Name = general.Name;
                HullLengthMeters = general.HullLengthMeters;
                HullWidthMeters = general.HullWidthMeters;
                VisualScaling = general.VisualScaling;
                UnityTag = general.UnityTag;
                UnityPrefabName = general.UnityPrefabName;
                SternMaxPercent = general.SternMaxPercent;
                MatchRaceCourseId = general.MatchRaceCourseId;
			}

			/// <summary>
			/// Hull length as drawn, with nothing stored for it in XML. It is recomputed on each
			/// read, so it follows later changes to either factor. With the defaults: 6.24 × 0.5 =
			/// 3.12.
			/// </summary>
			[XmlIgnore]
			public float VisualHullLengthMeters
			{
				get { return HullLengthMeters * VisualScaling; }
			}

			/// <summary>
			/// Stern limit in drawn units, computed from the drawn length rather than the raw hull
			/// length. With the defaults: 3.12 × 0.12 ≈ 0.374. Changing VisualScaling therefore
			/// changes this value as well.
			/// </summary>
			[XmlIgnore]
			public float SternMaxLen
			{
				get { return VisualHullLengthMeters * SternMaxPercent; }
			}

			/// <summary>
			/// Text fields (name, unityTag, unityPrefabName) are placed inside quotes and numeric
			/// fields are written bare. Values are formatted by AppendFormat's default number
			/// formatting.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat(
					"\"engineStepMs\" : {0}, \"boatId\" : {1}, \"name\" : \"{2}\", \"hullLengthMeters\" : {3}, \"hullWidthMeters\" : {4}, \"visualScaling\" : {5}, \"unityTag\" : \"{6}\", \"unityPrefabName\" : \"{7}\", \"sternMaxPercent\" : {8}, \"matchRaceCourseId\" : {9}",
					EngineStepMs, BoatId, Name, HullLengthMeters, HullWidthMeters, VisualScaling, UnityTag, UnityPrefabName, SternMaxPercent, MatchRaceCourseId
				);
				return json.Append(" }").ToString();
			}
		}

		/// <summary>
		/// Hull outline held as two point lists, upwind and downwind. Each list has a lazily built
		/// copy in which every coordinate is multiplied by m_scale.
		/// </summary>
		[Serializable]
		public class OutlineSetup
		{
			/// <summary>
			/// With these attributes the XML takes the form pointsUpwind containing repeated point
			/// elements. The same pattern applies to pointsDownwind below.
			/// </summary>
			[XmlArrayItem("point")]
			[XmlArray("pointsUpwind")]
			public List<XmlVector2D> PointsUpwind = new List<XmlVector2D>();

			[XmlArrayItem("point")]
			[XmlArray("pointsDownwind")]
			public List<XmlVector2D> PointsDownwind = new List<XmlVector2D>();

			/// <summary>
			/// Cache behind PointsUpwindScaled, where null means not built yet. Nothing here resets
			/// it, so once built it keeps the points and scale from that moment.
			/// </summary>
			[XmlIgnore]
			private List<XmlVector2D> m_pointsUpwindScaled;

			[XmlIgnore]
			private List<XmlVector2D> m_pointsDownwindScaled;

			/// <summary>
			/// Factor applied to every coordinate when a scaled cache is built. It is not read from
			/// or written to XML.
			/// </summary>
			[XmlIgnore]
			private float m_scale = 0.5f;

			/// <summary>
			/// The XML serializer uses this constructor, so the scale is fixed at 0.5 here whatever
			/// visualScaling the file holds. The scaled lists are built on first read, after the
			/// serializer fills the point lists.
			/// </summary>
			public OutlineSetup()
			{
				// XML default scale value
				m_scale = 0.5f;
			}

			/// <summary>
			/// Both caches are built immediately, while PointsUpwind and PointsDownwind are still
			/// the empty initializer lists. Both therefore start empty and, being non-null, are not
			/// rebuilt if points are added later.
			/// </summary>
			public OutlineSetup(float scale)
			{
				m_scale = scale;
				_RecalculateUpwindPointsScaled();
				_RecalculateDownwindPointsScaled();
			}

			/// <summary>
			/// Converts GS points into new XmlVector2D values. If one side is missing it is filled
			/// from the other, and both scaled caches are then built with the given scale.
			/// </summary>
			public OutlineSetup(GSBoatConfig.OutlineSetup outline, float scale)
			{
				m_scale = scale;

				// With no GS outline, the point lists stay the empty initializer lists, so both
				// caches are built empty.
				if (outline == null)
				{
					_RecalculateUpwindPointsScaled();
					_RecalculateDownwindPointsScaled();
					return;
				}

				// Fresh lists, so the GS points are never appended to anything already held.
				PointsUpwind = new List<XmlVector2D>();
				PointsDownwind = new List<XmlVector2D>();

				// These flags record whether the GS list had any entries, not whether any survived
				// the null filter. A GS list holding only null entries sets its flag yet adds no
				// points, and so blocks mirroring from the other side.
				bool hasPointsUpwind = false;
				bool hasPointsDownwind = false;

				var tmp = outline.PointsUpwind;
				int num = (tmp != null ? tmp.Count : 0);
				if (num > 0)
				{
					for (int i = 0; i < num; ++i)
					{
						var gsPoint = tmp[i];
						// Null GS points are skipped, so the copied list can be shorter than the
						// source list.
						if (gsPoint != null)
						{
							PointsUpwind.Add(new XmlVector2D { x = gsPoint.x, y = gsPoint.y });
						}
					}
					hasPointsUpwind = true;
				}

				tmp = outline.PointsDownwind;
				num = (tmp != null ? tmp.Count : 0);
				if (num > 0)
				{
					for (int i = 0; i < num; ++i)
					{
						var gsPoint = tmp[i];
						if (gsPoint != null)
						{
							PointsDownwind.Add(new XmlVector2D { x = gsPoint.x, y = gsPoint.y });
						}
					}
					hasPointsDownwind = true;
				}

				// Mirrors one side into the other when only one was given. For example, 4 upwind
				// points and a null downwind list yield 4 downwind points with the same
				// coordinates. The mirrored points are newly created, so later edits to one list's
				// points do not change the other list.
				if (!hasPointsDownwind)
				{
					if (hasPointsUpwind)
					{
						foreach (var point in PointsUpwind)
						{
							PointsDownwind.Add(new XmlVector2D { x = point.x, y = point.y });
						}
					}
					else
					{
						// Neither side had entries. The error goes to Unity's log, and
						// construction carries on with two empty lists rather than throwing.
						Debug.LogError("No outline set!");
					}
				}
				else if (!hasPointsUpwind)
				{
					foreach (var point in PointsDownwind)
					{
						PointsUpwind.Add(new XmlVector2D { x = point.x, y = point.y });
					}
				}

				// Scaled caches are built last, after mirroring, so both reflect the final lists.
				// For example, the point (2, -1) at scale 0.5 becomes (1, -0.5).
				_RecalculateUpwindPointsScaled();
				_RecalculateDownwindPointsScaled();
			}

			[XmlIgnore]
			public List<XmlVector2D> PointsUpwindScaled
			{
				// The getter returns the cached list itself, not a copy, so a caller that edits it
				// changes what every later reader sees.
				get 
				{ 
					if (m_pointsUpwindScaled == null)
						_RecalculateUpwindPointsScaled();
					return m_pointsUpwindScaled; 
				}
			}

			[XmlIgnore]
			public List<XmlVector2D> PointsDownwindScaled
			{
				// Built independently of the upwind cache: reading this property never builds the
				// other cache, and the reverse also holds.
				get 
				{ 
					if (m_pointsDownwindScaled == null)
						_RecalculateDownwindPointsScaled();
					return m_pointsDownwindScaled; 
				}
			}

			/// <summary>
			/// Replaces the cache with a new list that multiplies each point by m_scale, keeping
			/// the points' order. A null PointsUpwind gives an empty cache, not a null one.
			/// </summary>
			private void _RecalculateUpwindPointsScaled()
			{
				m_pointsUpwindScaled = new List<XmlVector2D>();
				for (int i = 0, num = (PointsUpwind != null ? PointsUpwind.Count : 0); i < num; ++i)
				{
					m_pointsUpwindScaled.Add(new XmlVector2D { x = PointsUpwind[i].x * m_scale, y = PointsUpwind[i].y * m_scale });
				}
			}

			/// <summary>
			/// Downwind counterpart, with the same ordering rule and the same empty-cache result on
			/// a null list.
			/// </summary>
			private void _RecalculateDownwindPointsScaled()
			{
				m_pointsDownwindScaled = new List<XmlVector2D>();
				for (int i = 0, num = (PointsDownwind != null ? PointsDownwind.Count : 0); i < num; ++i)
				{
					m_pointsDownwindScaled.Add(new XmlVector2D { x = PointsDownwind[i].x * m_scale, y = PointsDownwind[i].y * m_scale });
				}
			}

			/// <summary>
			/// Writes both lists as JSON arrays. A null or empty list prints [], and a null entry
			/// prints the literal null. Every element except the last is followed by ", ", so
			/// neither array gets a trailing comma.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ \"pointsUpwind\" : [");
				string strTmp;
				int num = (PointsUpwind != null ? PointsUpwind.Count : 0);
				for (int i = 0; i < num; ++i)
				{
					var point = PointsUpwind[i];
					strTmp = (point != null ? point.ToString() : "null");
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", strTmp);
					}
					else
					{
						json.Append(strTmp);
					}
				}

				json.Append("], \"pointsDownwind\" : [");
				num = (PointsDownwind != null ? PointsDownwind.Count : 0);
				for (int i = 0; i < num; ++i)
				{
					var point = PointsDownwind[i];
					strTmp = (point != null ? point.ToString() : "null");
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", strTmp);
					}
					else
					{
						json.Append(strTmp);
					}
				}

				return json.Append("] }").ToString();
			}
		}

		/// <summary>
		/// One sail: a type string plus a list of VppSetup entries, each pairing a reference speed
		/// with a float table.
		/// </summary>
		[Serializable]
		public class SailSetup
		{
			/// <summary>
			/// Type strings used by the default sails in SailsSetup. Type itself is a plain string,
			/// so XML can carry any value, not only these two.
			/// </summary>
			public sealed class Types
			{
				public const string Jib = "Jib";
				public const string Gennaker = "Gennaker";
			}

			/// <summary>
			/// A reference speed paired with a float table, filled either by XmlSerializer or by
			/// copying a GS VppSetup.
			/// </summary>
			[Serializable]
			public class VppSetup
			{
				[XmlElement("speedRefKnots")]
				public float SpeedRefKnots;

				[XmlArray("speedKnotsOverTwaDegrees")]
				[XmlArrayItem("floatValue")]
				public float[] SpeedKnotsOverTwaDegrees;

				/// <summary>
				/// XmlSerializer needs this parameterless constructor. Here both fields keep their
				/// defaults, 0 and null.
				/// </summary>
				public VppSetup()
				{
					// no-op
				}

				/// <summary>
				/// A null GS value returns early, leaving SpeedRefKnots at 0 and the table null.
				/// The array is assigned by reference, so this object and the GS object share one
				/// float array, and editing an element through either is seen by both.
				/// </summary>
				public VppSetup(GSBoatConfig.SailSetup.VppSetup vpp)
				{
					if (vpp == null)
						return;

					SpeedRefKnots = vpp.SpeedRefKnots;
					SpeedKnotsOverTwaDegrees = vpp.SpeedKnotsOverTwaDegrees;
				}

				/// <summary>
				/// A null table prints as []. The loop adds ", " after every value except the last
				/// one.
				/// </summary>
				public override string ToString()
				{
					var json = new StringBuilder("{ ");
					json.AppendFormat("\"speedRefKnots\" : {0}, \"speedKnotsOverTwaDegrees\" : [", SpeedRefKnots);
					int num = (SpeedKnotsOverTwaDegrees != null ? SpeedKnotsOverTwaDegrees.Length : 0);
					for (int i = 0; i < num; ++i)
					{
						if (i < num - 1)
						{
							json.AppendFormat("{0}, ", SpeedKnotsOverTwaDegrees[i]);
						}
						else
						{
							json.Append(SpeedKnotsOverTwaDegrees[i]);
						}
					}
					return json.Append("] }").ToString();
				}
			}

			[XmlElement("type")]
			public string Type;

			[XmlArrayItem("vpp")]
			[XmlArray("vpps")]
			public List<VppSetup> Vpps;

			/// <summary>
			/// XmlSerializer needs this parameterless constructor. Here Type and Vpps stay null,
			/// since they have no initializers.
			/// </summary>
			public SailSetup()
			{
				// no-op
			}

			/// <summary>
			/// Type stores the GS value's text form from ToString. Vpps is always a new list here,
			/// even when the GS list is null or empty. A null GS entry still adds a VppSetup
			/// holding 0 and a null table, because that constructor returns early on null.
			/// </summary>
			public SailSetup(GSBoatConfig.SailSetup sail)
			{
				if (sail == null)
					return;

				Type = sail.Type.ToString();
				Vpps = new List<VppSetup>();
				for (int i = 0, num = (sail.Vpps != null ? sail.Vpps.Count : 0); i < num; ++i)
				{
					Vpps.Add(new VppSetup(sail.Vpps[i]));
				}
			}

			/// <summary>
			/// Type goes inside quotes. A null Vpps prints [], and a null entry prints null, using
			/// the same separator rule as the other arrays.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat("\"type\" : \"{0}\", \"vpps\" : [", Type);
				string strTmp;
				int num = (Vpps != null ? Vpps.Count : 0);
				for (int i = 0; i < num; ++i)
				{
					var vpp = Vpps[i];
					strTmp = (vpp != null ? vpp.ToString() : "null");
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", strTmp);
					}
					else
					{
						json.Append(strTmp);
					}
				}
				return json.Append("] }").ToString();
			}
		}

		/// <summary>
		/// Groups both sails, whether a gennaker is available, the switch time and the flap
		/// thresholds.
		/// </summary>
		[Serializable]
		public class SailsSetup
		{
			/// <summary>
			/// Three threshold values. The second element name keeps the spelling "Downind", so an
			/// XML file must use exactly that spelling to set it.
			/// </summary>
			[Serializable]
			public class SailFlapSetup
			{
				[XmlElement("twaDegreesThresholdUpwindGennaker")]
				public float TwaDegreesThresholdUpwindGennaker;

				[XmlElement("twaDegreesThresholdDownindGennaker")]
				public float TwaDegreesThresholdDownindGennaker;

				[XmlElement("twaDegreesThresholdUpwindJib")]
				public float TwaDegreesThresholdUpwindJib;

				/// <summary>
				/// XmlSerializer needs this parameterless constructor. Here all three thresholds
				/// stay 0.
				/// </summary>
				public SailFlapSetup()
				{
					// no-op
				}

				public SailFlapSetup(GSBoatConfig.SailsSetup.SailFlapSetup flap)
				{
					TwaDegreesThresholdUpwindGennaker = flap.TwaDegreesThresholdUpwindGennaker;
					TwaDegreesThresholdDownindGennaker = flap.TwaDegreesThresholdDownindGennaker;
					TwaDegreesThresholdUpwindJib = flap.TwaDegreesThresholdUpwindJib;
				}

				public override string ToString()
				{
					var json = new StringBuilder("{ ");
					json.AppendFormat(
						"\"twaDegreesThresholdUpwindGennaker\" : {0}, \"twaDegreesThresholdDownindGennaker\" : {1}, \"twaDegreesThresholdUpwindJib\" : {2}",
						TwaDegreesThresholdUpwindGennaker, TwaDegreesThresholdDownindGennaker, TwaDegreesThresholdUpwindJib
					);
					return json.Append(" }").ToString();
				}
			}

			/// <summary>
			/// Default jib: a single VppSetup with SpeedRefKnots 20 and a built-in table. The GS
			/// constructor replaces this whole object, table included.
			/// </summary>
			[XmlElement("jib")]
			public SailSetup Jib = new SailSetup
			{
				Type = SailSetup.Types.Jib,
				Vpps = new List<SailSetup.VppSetup>(new []
				{
					new BoatConfig.SailSetup.VppSetup
					{
						SpeedRefKnots = 20.0f,
						SpeedKnotsOverTwaDegrees = new[]
						{
							-1.9211f, -1.8936f, -1.8366f, -1.7513f, -1.6388f, -1.5004f, -1.3373f, -1.1506f, -0.9417f, -0.7117f,
							-0.4618f, -0.1933f, 0.0928f, 0.395f, 0.7123f, 1.0435f, 1.3796f, 1.7022f, 2.0105f, 2.3047f, 2.5849f,
							2.8512f, 3.1037f, 3.3427f, 3.5681f, 3.7802f, 3.979f, 4.1647f, 4.3374f, 4.4972f, 4.6443f, 4.7788f,
							4.902f, 5.0193f, 5.1315f, 5.2386f, 5.3407f, 5.4379f, 5.5303f, 5.6181f, 5.7013f, 5.78f, 5.8543f,
							5.9243f, 5.9902f, 6.052f, 6.1097f, 6.1636f, 6.2137f, 6.2601f, 6.3029f, 6.3422f, 6.3781f, 6.4107f,
							6.4401f, 6.4664f, 6.4898f, 6.5102f, 6.5278f, 6.5427f, 6.555f, 6.5648f, 6.5722f, 6.5773f, 6.5801f,
							6.5809f, 6.5797f, 6.5765f, 6.5715f, 6.5648f, 6.5565f, 6.5467f, 6.5355f, 6.5229f, 6.5091f, 6.4942f,
							6.4783f, 6.4614f, 6.4437f, 6.4253f, 6.4063f, 6.3867f, 6.3668f, 6.3464f, 6.3259f, 6.3052f, 6.2845f,
							6.2638f, 6.2433f, 6.2231f, 6.2032f, 6.1836f, 6.1641f, 6.1447f, 6.1253f, 6.1059f, 6.0866f, 6.0674f,
							6.0482f, 6.029f, 6.01f, 5.991f, 5.972f, 5.9531f, 5.9343f, 5.9156f, 5.8969f, 5.8783f, 5.8598f, 5.8413f,
							5.8229f, 5.8046f, 5.7864f, 5.7682f, 5.7501f, 5.7321f, 5.7142f, 5.6964f, 5.6786f, 5.661f, 5.6434f,
							5.6259f, 5.6085f, 5.5912f, 5.574f, 5.5569f, 5.5399f, 5.523f, 5.5061f, 5.4894f, 5.4728f, 5.4563f,
							5.4398f, 5.4235f, 5.4073f, 5.3912f, 5.3752f, 5.3593f, 5.3436f, 5.3279f, 5.3124f, 5.297f, 5.2816f,
							5.2665f, 5.2514f, 5.2364f, 5.2216f, 5.2069f, 5.1923f, 5.1779f, 5.1636f, 5.1494f, 5.1353f, 5.1214f,
							5.1076f, 5.0939f, 5.0804f, 5.067f, 5.0537f, 5.0406f, 5.0277f, 5.0148f, 5.0021f, 4.9896f, 4.9772f,
							4.965f, 4.9529f, 4.9409f, 4.9291f, 4.9175f, 4.906f, 4.8947f, 4.8835f, 4.8725f, 4.8617f, 4.851f,
							4.8404f, 4.8301f, 4.8199f, 4.8099f, 4.8f
						}
					}
				})
			};

			/// <summary>
			/// Default gennaker, built the same way as Jib but with its own table.
			/// </summary>
			[XmlElement("gennaker")]
			public SailSetup Gennaker = new SailSetup
			{
				Type = SailSetup.Types.Gennaker,
				Vpps = new List<SailSetup.VppSetup>(new []
				{
					new BoatConfig.SailSetup.VppSetup
					{
						SpeedRefKnots = 20.0f,
						SpeedKnotsOverTwaDegrees = new[]
						{
							-2.2f, -2.1825f, -2.1617f, -2.1373f, -2.1091f, -2.0771f, -2.0409f, -2.0005f, -1.9556f, -1.906f,
							-1.8517f, -1.7923f, -1.7277f, -1.6578f, -1.5823f, -1.5011f, -1.414f, -1.3208f, -1.2214f, -1.1154f,
							-1.0029f, -0.8835f, -0.7571f, -0.6236f, -0.4827f, -0.3342f, -0.1781f, -0.0143f, 0.1553f, 0.3302f,
							0.5104f, 0.6955f, 0.8854f, 1.08f, 1.2789f, 1.4821f, 1.6894f, 1.9005f, 2.1152f, 2.3334f, 2.5549f,
							2.7795f, 3.0069f, 3.2371f, 3.4698f, 3.7048f, 3.9419f, 4.181f, 4.4218f, 4.6642f, 4.908f, 5.1529f,
							5.3988f, 5.6455f, 5.8929f, 6.1406f, 6.3886f, 6.6366f, 6.8844f, 7.1319f, 7.3789f, 7.6251f, 7.8704f,
							8.1146f, 8.3575f, 8.5989f, 8.8386f, 9.0765f, 9.3123f, 9.5458f, 9.7769f, 10.0053f, 10.231f,
							10.4536f, 10.673f, 10.889f, 11.1014f, 11.31f, 11.5147f, 11.7152f, 11.9113f, 12.1029f, 12.2898f,
							12.4717f, 12.6486f, 12.8201f, 12.9861f, 13.1464f, 13.3009f, 13.4493f, 13.5914f, 13.7271f, 13.8561f,
							13.9783f, 14.0935f, 14.2015f, 14.3021f, 14.395f, 14.4802f, 14.5574f, 14.6265f, 14.6872f, 14.7393f,
							14.7827f, 14.8172f, 14.8425f, 14.8586f, 14.8651f, 14.8619f, 14.8489f, 14.8258f, 14.7932f, 14.7521f,
							14.7028f, 14.6456f, 14.5808f, 14.5087f, 14.4297f, 14.3441f, 14.2521f, 14.1542f, 14.0505f, 13.9415f,
							13.8274f, 13.7085f, 13.5852f, 13.4578f, 13.3266f, 13.1919f, 13.054f, 12.9133f, 12.77f, 12.6245f,
							12.477f, 12.328f, 12.1777f, 12.0264f, 11.8744f, 11.7221f, 11.5698f, 11.4177f, 11.2662f, 11.1138f,
							10.9596f, 10.8039f, 10.6469f, 10.489f, 10.3305f, 10.1717f, 10.0128f, 9.8542f, 9.6961f, 9.5389f,
							9.3829f, 9.2283f, 9.0755f, 8.9248f, 8.7764f, 8.6306f, 8.4879f, 8.3483f, 8.2123f, 8.0802f, 7.9522f,
							7.8287f, 7.7099f, 7.5961f, 7.4877f, 7.3849f, 7.2881f, 7.1975f, 7.1134f, 7.0361f, 6.966f, 6.9033f,
							6.8484f, 6.8015f, 6.7629f, 6.7329f, 6.7118f, 6.7f
						}
					}
				})
			};

			/// <summary>
			/// Stored apart from Gennaker, so a config can hold a full gennaker setup and still
			/// report that the boat has none.
			/// </summary>
			[XmlElement("hasGennaker")]
			public bool HasGennaker = true;

			[XmlElement("sailSwitchTimeS")]
			public float SailSwitchTimeS = 2.5f;

			/// <summary>
			/// Default thresholds are 20, 160 and 18, matching the field order below.
			/// </summary>
			[XmlElement("flap")]
			public SailFlapSetup Flap = new SailFlapSetup
			{
				TwaDegreesThresholdUpwindGennaker = 20.0f,
				TwaDegreesThresholdDownindGennaker = 160.0f,
				TwaDegreesThresholdUpwindJib = 18.0f
			};

			public SailsSetup()
			{
				// no-op
			}

			/// <summary>
			/// On a null GS value, all the defaults above stay. Otherwise both sails are rebuilt
			/// from GS data. A null GS Jib therefore gives a SailSetup whose Type and Vpps are
			/// null, not the built-in default jib.
			/// </summary>
			public SailsSetup(GSBoatConfig.SailsSetup sails)
			{
				if (sails == null)
					return;
				
				Jib = new SailSetup(sails.Jib);
				Gennaker = new SailSetup(sails.Gennaker);
				HasGennaker = sails.HasGennaker;
				SailSwitchTimeS = sails.SailSwitchTimeS;
				Flap = new SailFlapSetup(sails.Flap);
			}

			/// <summary>
			/// Jib, Gennaker and Flap are inserted through their own ToString. HasGennaker is
			/// lowercased because bool.ToString returns "True"/"False", while the JSON literals are
			/// "true"/"false".
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat(
					"\"jib\" : {0}, \"gennaker\" : {1}, \"hasGennaker\" : {2}, \"sailSwitchTimeS\" : {3}, \"flap\" : {4}",
					Jib, Gennaker, HasGennaker.ToString().ToLower(), SailSwitchTimeS, Flap
				);
				return json.Append(" }").ToString();
			}
		}

		/// <summary>
		/// Penalty values: by default a speed ratio of 0.5, damping of 10 in each direction and a
		/// duration of 13.
		/// </summary>
		[Serializable]
		public class PenaltySetup
		{
			[XmlElement("speedRatio")]
			public float SpeedRatio = 0.5f;

			[XmlElement("accelerationDamping")]
			public float AccelerationDamping = 10.0f;

			[XmlElement("decelerationDamping")]
			public float DecelerationDamping = 10.0f;

			[XmlElement("durationS")]
			public float DurationS = 13f;

			public PenaltySetup()
			{
				// no-op
			}

			/// <summary>
			/// Copies all four fields one by one. On null, the defaults above stay.
			/// </summary>
			public PenaltySetup(GSBoatConfig.PenaltySetup penalty)
			{
				if (penalty == null)
					return;

				SpeedRatio = penalty.SpeedRatio;
				AccelerationDamping = penalty.AccelerationDamping;
				DecelerationDamping = penalty.DecelerationDamping;
				DurationS = penalty.DurationS;
			}

			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat(
					"\"speedRatio\" : {0}, \"accelerationDamping\" : {1}, \"decelerationDamping\" : {2}, \"durationS\" : {3}",
					SpeedRatio, AccelerationDamping, DecelerationDamping, DurationS
				);
				return json.Append(" }").ToString();
			}
		}

		/// <summary>
		/// Trim values: a speed ratio, two damping factors and a multiplier table.
		/// </summary>
		[Serializable]
		public class TrimSetup
		{
			[XmlElement("speedRatio")]
			public float SpeedRatio = 0.02f;

			[XmlElement("accelerationDamping")]
			public float AccelerationDamping = 0.75f;

			[XmlElement("decelerationDamping")]
			public float DecelerationDamping = 0.75f;

			[XmlArray("ratioMutiplicatorOverTwa")]
			[XmlArrayItem("floatValue")]
			public float[] RatioMutiplicatorOverTwa = new[]
			{
				1.0f, 0.9999f, 0.9996f, 0.9992f, 0.9986f, 0.9978f, 0.9968f, 0.9957f, 0.9945f, 0.9931f, 0.9915f,
				0.9898f, 0.9880f, 0.9861f, 0.9840f, 0.9818f, 0.9794f, 0.9770f, 0.9744f, 0.9718f, 0.9690f, 0.9662f,
				0.9632f, 0.9602f, 0.9571f, 0.9539f, 0.9506f, 0.9473f, 0.9439f, 0.9404f, 0.9369f, 0.9334f, 0.9297f,
				0.9261f, 0.9224f, 0.9186f, 0.9149f, 0.9111f, 0.9073f, 0.9034f, 0.8996f, 0.8957f, 0.8919f, 0.8880f,
				0.8842f, 0.8803f, 0.8765f, 0.8727f, 0.8689f, 0.8651f, 0.8614f, 0.8577f, 0.8540f, 0.8504f, 0.8468f,
				0.8433f, 0.8399f, 0.8365f, 0.8332f, 0.8299f, 0.8267f, 0.8236f, 0.8206f, 0.8177f, 0.8148f, 0.8121f,
				0.8095f, 0.8069f, 0.8045f, 0.8022f, 0.8000f, 0.7979f, 0.7958f, 0.7937f, 0.7917f, 0.7897f, 0.7877f,
				0.7858f, 0.7838f, 0.7819f, 0.7801f, 0.7782f, 0.7764f, 0.7746f, 0.7728f, 0.7711f, 0.7694f, 0.7677f,
				0.7660f, 0.7644f, 0.7628f, 0.7612f, 0.7596f, 0.7581f, 0.7566f, 0.7551f, 0.7536f, 0.7521f, 0.7507f,
				0.7493f, 0.7480f, 0.7466f, 0.7453f, 0.7440f, 0.7427f, 0.7414f, 0.7402f, 0.7390f, 0.7378f, 0.7366f,
				0.7355f, 0.7343f, 0.7332f, 0.7321f, 0.7311f, 0.7300f, 0.7290f, 0.7280f, 0.7270f, 0.7261f, 0.7251f,
				0.7242f, 0.7233f, 0.7224f, 0.7216f, 0.7207f, 0.7199f, 0.7191f, 0.7183f, 0.7175f, 0.7168f, 0.7161f,
				0.7154f, 0.7147f, 0.7140f, 0.7133f, 0.7127f, 0.7121f, 0.7115f, 0.7109f, 0.7103f, 0.7098f, 0.7093f,
				0.7087f, 0.7082f, 0.7078f, 0.7073f, 0.7068f, 0.7064f, 0.7060f, 0.7056f, 0.7052f, 0.7048f, 0.7045f,
				0.7041f, 0.7038f, 0.7035f, 0.7032f, 0.7029f, 0.7026f, 0.7024f, 0.7021f, 0.7019f, 0.7017f, 0.7015f,
				0.7013f, 0.7011f, 0.7010f, 0.7008f, 0.7007f, 0.7006f, 0.7005f, 0.7004f, 0.7003f, 0.7002f, 0.7001f,
				0.7001f, 0.7000f, 0.7000f, 0.7000f, 0.7000f
			};

			/// <summary>
			/// XmlSerializer needs this parameterless constructor; all fields keep the initializer
			/// defaults, table included.
			/// </summary>
			public TrimSetup()
			{
				// no-op
			}

			/// <summary>
			/// On null, the defaults stay, including the built-in table. Otherwise the table
			/// reference is taken from the GS object, so both objects share one array.
			/// </summary>
			public TrimSetup(GSBoatConfig.TrimSetup trim)
			{
				if (trim == null)
					return;

				SpeedRatio = trim.SpeedRatio;
				AccelerationDamping = trim.AccelerationDamping;
				DecelerationDamping = trim.DecelerationDamping;
				RatioMutiplicatorOverTwa = trim.RatioMutiplicatorOverTwa;
			}

			/// <summary>
			/// The table is written under the key speedKnotsOverTwaDegrees, not under its XML
			/// element name ratioMutiplicatorOverTwa. Code that reads this text must look for that
			/// key.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat(
					"\"speedRatio\" : {0}, \"accelerationDamping\" : {1}, \"decelerationDamping\" : {2}, \"speedKnotsOverTwaDegrees\" : [",
					SpeedRatio, AccelerationDamping, DecelerationDamping
				);
				int num = (RatioMutiplicatorOverTwa != null ? RatioMutiplicatorOverTwa.Length : 0);
				for (int i = 0; i < num; ++i)
				{
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", RatioMutiplicatorOverTwa[i]);
					}
					else
					{
						json.Append(RatioMutiplicatorOverTwa[i]);
					}
				}
				return json.Append("] }").ToString();
			}
		}

		/// <summary>
		/// Rotation values: scalar speeds and dampings, two damping-ratio tables, and limits for
		/// auto simulation and panic mode.
		/// </summary>
		[Serializable]
		public class RotationSetup
		{
			[XmlElement("baseSpeed")]
			public float BaseSpeed = 90f;

			[XmlElement("tapForcedSpeed")]
			public float TapForcedSpeed = 20f;

			[XmlElement("baseAccelerationDamping")]
			public float BaseAccelerationDamping = 3f;

			[XmlElement("baseDecelerationDamping")]
			public float BaseDecelerationDamping = 3f;

			[XmlElement("minSpeedPercent")]
			public float MinSpeedPercent = 0.2f;

			[XmlElement("advanceSpeedRefKnots")]
			public float AdvanceSpeedRefKnots = 8.0f;

			[XmlArray("accelerationDampingRatioOverTwa")]
			[XmlArrayItem("floatValue")]
			public float[] AccelerationDampingRatioOverTwa = new[]
			{
				0.05f, 0.0503f, 0.0514f, 0.0531f, 0.0554f, 0.0584f, 0.0621f, 0.0663f, 0.0711f, 0.0765f, 0.0824f,
				0.0889f, 0.0960f, 0.1035f, 0.1116f, 0.1201f, 0.1291f, 0.1385f, 0.1484f, 0.1587f, 0.1694f, 0.1805f,
				0.1920f, 0.2038f, 0.2160f, 0.2285f, 0.2413f, 0.2545f, 0.2678f, 0.2815f, 0.2954f, 0.3096f, 0.3239f,
				0.3385f, 0.3532f, 0.3682f, 0.3833f, 0.3985f, 0.4138f, 0.4293f, 0.4449f, 0.4605f, 0.4762f, 0.4919f,
				0.5077f, 0.5235f, 0.5393f, 0.5551f, 0.5709f, 0.5866f, 0.6022f, 0.6178f, 0.6333f, 0.6486f, 0.6639f,
				0.6790f, 0.6940f, 0.7087f, 0.7234f, 0.7378f, 0.7519f, 0.7659f, 0.7796f, 0.7931f, 0.8062f, 0.8191f,
				0.8317f, 0.8439f, 0.8558f, 0.8673f, 0.8785f, 0.8893f, 0.8997f, 0.9096f, 0.9192f, 0.9283f, 0.9369f,
				0.9450f, 0.9526f, 0.9598f, 0.9664f, 0.9724f, 0.9779f, 0.9829f, 0.9872f, 0.9909f, 0.9941f, 0.9965f,
				0.9984f, 0.9995f, 1.0000f, 1.0000f, 0.9999f, 0.9996f, 0.9990f, 0.9984f, 0.9975f, 0.9965f, 0.9953f,
				0.9940f, 0.9925f, 0.9908f, 0.9890f, 0.9871f, 0.9851f, 0.9829f, 0.9805f, 0.9781f, 0.9755f, 0.9728f,
				0.9700f, 0.9672f, 0.9641f, 0.9610f, 0.9579f, 0.9546f, 0.9512f, 0.9477f, 0.9442f, 0.9406f, 0.9369f,
				0.9332f, 0.9294f, 0.9256f, 0.9217f, 0.9177f, 0.9137f, 0.9097f, 0.9056f, 0.9015f, 0.8974f, 0.8932f,
				0.8891f, 0.8849f, 0.8807f, 0.8765f, 0.8723f, 0.8681f, 0.8639f, 0.8597f, 0.8556f, 0.8514f, 0.8473f,
				0.8432f, 0.8391f, 0.8351f, 0.8311f, 0.8272f, 0.8233f, 0.8195f, 0.8157f, 0.8120f, 0.8083f, 0.8047f,
				0.8012f, 0.7978f, 0.7945f, 0.7912f, 0.7880f, 0.7850f, 0.7820f, 0.7791f, 0.7764f, 0.7737f, 0.7712f,
				0.7688f, 0.7665f, 0.7644f, 0.7623f, 0.7604f, 0.7587f, 0.7571f, 0.7557f, 0.7544f, 0.7532f, 0.7523f,
				0.7515f, 0.7508f, 0.7504f, 0.7501f, 0.7500f
			};

			[XmlArray("decelerationDampingRatioOverTwa")]
			[XmlArrayItem("floatValue")]
			public float[] DecelerationDampingRatioOverTwa = new[]
			{
				1.0f, 0.9999f, 0.9996f, 0.9992f, 0.9985f, 0.9977f, 0.9968f, 0.9956f, 0.9943f, 0.9929f, 0.9913f,
				0.9896f, 0.9877f, 0.9856f, 0.9835f, 0.9812f, 0.9788f, 0.9763f, 0.9736f, 0.9709f, 0.9680f, 0.9650f,
				0.9620f, 0.9588f, 0.9555f, 0.9522f, 0.9488f, 0.9453f, 0.9417f, 0.9380f, 0.9343f, 0.9305f, 0.9267f,
				0.9228f, 0.9189f, 0.9149f, 0.9109f, 0.9068f, 0.9027f, 0.8986f, 0.8944f, 0.8903f, 0.8861f, 0.8819f,
				0.8777f, 0.8735f, 0.8693f, 0.8651f, 0.8609f, 0.8568f, 0.8526f, 0.8485f, 0.8444f, 0.8403f, 0.8363f,
				0.8323f, 0.8283f, 0.8244f, 0.8206f, 0.8168f, 0.8131f, 0.8094f, 0.8058f, 0.8023f, 0.7988f, 0.7954f,
				0.7921f, 0.7890f, 0.7859f, 0.7828f, 0.7800f, 0.7772f, 0.7745f, 0.7719f, 0.7695f, 0.7671f, 0.7649f,
				0.7629f, 0.7610f, 0.7592f, 0.7575f, 0.7560f, 0.7547f, 0.7535f, 0.7525f, 0.7516f, 0.7510f, 0.7504f,
				0.7501f, 0.7500f, 0.7500f, 0.7502f, 0.7506f, 0.7512f, 0.7519f, 0.7528f, 0.7539f, 0.7551f, 0.7565f,
				0.7580f, 0.7596f, 0.7614f, 0.7633f, 0.7654f, 0.7676f, 0.7699f, 0.7723f, 0.7749f, 0.7775f, 0.7803f,
				0.7831f, 0.7861f, 0.7892f, 0.7923f, 0.7956f, 0.7989f, 0.8023f, 0.8057f, 0.8093f, 0.8129f, 0.8166f,
				0.8203f, 0.8241f, 0.8279f, 0.8318f, 0.8357f, 0.8397f, 0.8437f, 0.8477f, 0.8518f, 0.8559f, 0.8600f,
				0.8641f, 0.8682f, 0.8724f, 0.8765f, 0.8806f, 0.8847f, 0.8889f, 0.8930f, 0.8971f, 0.9011f, 0.9052f,
				0.9092f, 0.9131f, 0.9171f, 0.9210f, 0.9248f, 0.9286f, 0.9324f, 0.9361f, 0.9397f, 0.9433f, 0.9467f,
				0.9502f, 0.9535f, 0.9568f, 0.9599f, 0.9630f, 0.9660f, 0.9689f, 0.9717f, 0.9744f, 0.9770f, 0.9794f,
				0.9818f, 0.9840f, 0.9861f, 0.9880f, 0.9899f, 0.9916f, 0.9931f, 0.9945f, 0.9958f, 0.9969f, 0.9978f,
				0.9986f, 0.9992f, 0.9996f, 0.9999f, 1.0000f
			};
			[XmlElement("autoSimulationMaxNumIterations")]
			public int AutoSimulationMaxNumIterations = 40;

			[XmlElement("twaTargetAngleDegreesStopThreshold")]
			public float TwaTargetAngleDegreesStopThreshold = 0.5f;
			
			[XmlElement("panicModeMaxRotationSpeed")]
			public float PanicModeMaxRotationSpeed = 20f;

			[XmlElement("panicModeHeadingDegrees")]
			public float PanicModeHeadingDegrees = 30f;

            [XmlElement("speedTresholdForManeuver")]
            public float SpeedTresholdForManeuver = 20f;

			/// <summary>
			/// XmlSerializer needs this parameterless constructor; both tables and all scalars keep
			/// the initializer defaults.
			/// </summary>
			public RotationSetup()
			{
				// no-op
			}

			/// <summary>
			/// Copies all thirteen fields; the two tables are copied by reference, not cloned. On
			/// null, every default stays.
			/// </summary>
			public RotationSetup(GSBoatConfig.RotationSetup rotation)
			{
				if (rotation == null)
					return;

				BaseSpeed = rotation.BaseSpeed;
				TapForcedSpeed = rotation.TapForcedSpeed;
				BaseAccelerationDamping = rotation.BaseAccelerationDamping;
				BaseDecelerationDamping = rotation.BaseDecelerationDamping;
				MinSpeedPercent = rotation.MinSpeedPercent;
				AdvanceSpeedRefKnots = rotation.AdvanceSpeedRefKnots;
				AccelerationDampingRatioOverTwa = rotation.AccelerationDampingRatioOverTwa;
				DecelerationDampingRatioOverTwa = rotation.DecelerationDampingRatioOverTwa;
				AutoSimulationMaxNumIterations = rotation.AutoSimulationMaxNumIterations;
				TwaTargetAngleDegreesStopThreshold = rotation.TwaTargetAngleDegreesStopThreshold;
				PanicModeMaxRotationSpeed = rotation.PanicModeMaxRotationSpeed;
				PanicModeHeadingDegrees = rotation.PanicModeHeadingDegrees;
				SpeedTresholdForManeuver = rotation.SpeedTresholdForManeuver;
			}

			/// <summary>
			/// Writes the object in three parts: the first six scalars, then the two tables as
			/// arrays, then the last five scalars. Each key matches its XML element name.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat("\"baseSpeed\" : {0}, \"tapForcedSpeed\" : {1}, \"baseAccelerationDamping\" : {2}, \"baseDecelerationDamping\" : {3}, \"minSpeedPercent\" : {4}, \"advanceSpeedRefKnots\" : {5}, \"accelerationDampingRatioOverTwa\" : [",
					BaseSpeed, TapForcedSpeed, BaseAccelerationDamping, BaseDecelerationDamping, MinSpeedPercent, AdvanceSpeedRefKnots
				);
				int num = (AccelerationDampingRatioOverTwa != null ? AccelerationDampingRatioOverTwa.Length : 0);
				for (int i = 0; i < num; ++i)
				{
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", AccelerationDampingRatioOverTwa[i]);
					}
					else
					{
						json.Append(AccelerationDampingRatioOverTwa[i]);
					}
				}
				// Closes the acceleration array and opens the deceleration array with the same key
				// spelling as the XML element.
				json.Append("], \"decelerationDampingRatioOverTwa\" : [");

				num = (DecelerationDampingRatioOverTwa != null ? DecelerationDampingRatioOverTwa.Length : 0);
				for (int i = 0; i < num; ++i)
				{
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", DecelerationDampingRatioOverTwa[i]);
					}
					else
					{
						json.Append(DecelerationDampingRatioOverTwa[i]);
					}
				}
				// The leading "], " closes the deceleration array before the trailing scalars are
				// added.
				json.AppendFormat("], \"autoSimulationMaxNumIterations\" : {0}, \"twaTargetAngleDegreesStopThreshold\" : {1}, \"panicModeMaxRotationSpeed\" : {2}, \"panicModeHeadingDegrees\" : {3}, \"speedTresholdForManeuver\" : {4}",
					AutoSimulationMaxNumIterations, TwaTargetAngleDegreesStopThreshold, PanicModeMaxRotationSpeed, PanicModeHeadingDegrees, SpeedTresholdForManeuver
				);
				return json.Append(" }").ToString();
			}
		}

		/// <summary>
		/// Advance values: base dampings, two damping-ratio tables and a speed factor.
		/// </summary>
		[Serializable]
		public class AdvanceSetup
		{
			[XmlElement("baseAccelerationDamping")]
			public float BaseAccelerationDamping = 0.75f;

			[XmlElement("baseDecelerationDamping")]
			public float BaseDecelerationDamping = 0.5f;

			/// <summary>
			/// No constructor here sets this field, it has no XML element, and ToString skips it. A
			/// new or GS-copied AdvanceSetup therefore holds 0 until something assigns it.
			/// </summary>
			[XmlIgnore]
			public float SpeedLimitKnots;

			[XmlArray("accelerationDampingRatioOverTwa")]
			[XmlArrayItem("floatValue")]
			public float[] AccelerationDampingRatioOverTwa = new[]
			{
				0.75f, 0.7501f, 0.7504f, 0.7508f, 0.7514f, 0.7522f, 0.7532f, 0.7543f, 0.7556f, 0.7570f, 0.7586f,
				0.7603f, 0.7621f, 0.7641f, 0.7663f, 0.7685f, 0.7709f, 0.7734f, 0.7760f, 0.7787f, 0.7816f, 0.7845f,
				0.7875f, 0.7906f, 0.7939f, 0.7972f, 0.8005f, 0.8040f, 0.8075f, 0.8111f, 0.8148f, 0.8185f, 0.8223f,
				0.8262f, 0.8301f, 0.8340f, 0.8380f, 0.8420f, 0.8461f, 0.8501f, 0.8543f, 0.8584f, 0.8625f, 0.8667f,
				0.8708f, 0.8750f, 0.8792f, 0.8833f, 0.8875f, 0.8916f, 0.8957f, 0.8999f, 0.9039f, 0.9080f, 0.9120f,
				0.9160f, 0.9199f, 0.9238f, 0.9277f, 0.9315f, 0.9352f, 0.9389f, 0.9425f, 0.9460f, 0.9495f, 0.9528f,
				0.9561f, 0.9594f, 0.9625f, 0.9655f, 0.9685f, 0.9713f, 0.9740f, 0.9766f, 0.9791f, 0.9815f, 0.9837f,
				0.9859f, 0.9879f, 0.9897f, 0.9914f, 0.9930f, 0.9944f, 0.9957f, 0.9968f, 0.9978f, 0.9986f, 0.9992f,
				0.9996f, 0.9999f, 1.0000f, 0.9999f, 0.9996f, 0.9992f, 0.9986f, 0.9978f, 0.9968f, 0.9957f, 0.9944f,
				0.9930f, 0.9914f, 0.9897f, 0.9879f, 0.9859f, 0.9837f, 0.9815f, 0.9791f, 0.9766f, 0.9740f, 0.9713f,
				0.9685f, 0.9655f, 0.9625f, 0.9594f, 0.9561f, 0.9528f, 0.9495f, 0.9460f, 0.9425f, 0.9389f, 0.9352f,
				0.9315f, 0.9277f, 0.9238f, 0.9199f, 0.9160f, 0.9120f, 0.9080f, 0.9039f, 0.8999f, 0.8957f, 0.8916f,
				0.8875f, 0.8833f, 0.8792f, 0.8750f, 0.8708f, 0.8667f, 0.8625f, 0.8584f, 0.8543f, 0.8501f, 0.8461f,
				0.8420f, 0.8380f, 0.8340f, 0.8301f, 0.8262f, 0.8223f, 0.8185f, 0.8148f, 0.8111f, 0.8075f, 0.8040f,
				0.8005f, 0.7972f, 0.7939f, 0.7906f, 0.7875f, 0.7845f, 0.7816f, 0.7787f, 0.7760f, 0.7734f, 0.7709f,
				0.7685f, 0.7663f, 0.7641f, 0.7621f, 0.7603f, 0.7586f, 0.7570f, 0.7556f, 0.7543f, 0.7532f, 0.7522f,
				0.7514f, 0.7508f, 0.7504f, 0.7501f, 0.7500f
			};

			[XmlArray("decelerationDampingRatioOverTwa")]
			[XmlArrayItem("floatValue")]
			public float[] DecelerationDampingRatioOverTwa = new[]
			{
				1.0f, 0.9999f, 0.9996f, 0.9992f, 0.9986f, 0.9978f, 0.9968f, 0.9957f, 0.9944f, 0.9930f, 0.9914f,
				0.9897f, 0.9879f, 0.9859f, 0.9837f, 0.9815f, 0.9791f, 0.9766f, 0.9740f, 0.9713f, 0.9685f, 0.9655f,
				0.9625f, 0.9594f, 0.9561f, 0.9528f, 0.9495f, 0.9460f, 0.9425f, 0.9389f, 0.9352f, 0.9315f, 0.9277f,
				0.9238f, 0.9199f, 0.9160f, 0.9120f, 0.9080f, 0.9039f, 0.8999f, 0.8957f, 0.8916f, 0.8875f, 0.8833f,
				0.8792f, 0.8750f, 0.8708f, 0.8667f, 0.8625f, 0.8584f, 0.8543f, 0.8501f, 0.8461f, 0.8420f, 0.8380f,
				0.8340f, 0.8301f, 0.8262f, 0.8223f, 0.8185f, 0.8148f, 0.8111f, 0.8075f, 0.8040f, 0.8005f, 0.7972f,
				0.7939f, 0.7906f, 0.7875f, 0.7845f, 0.7816f, 0.7787f, 0.7760f, 0.7734f, 0.7709f, 0.7685f, 0.7663f,
				0.7641f, 0.7621f, 0.7603f, 0.7586f, 0.7570f, 0.7556f, 0.7543f, 0.7532f, 0.7522f, 0.7514f, 0.7508f,
				0.7504f, 0.7501f, 0.7500f, 0.7501f, 0.7504f, 0.7508f, 0.7514f, 0.7522f, 0.7532f, 0.7543f, 0.7556f,
				0.7570f, 0.7586f, 0.7603f, 0.7621f, 0.7641f, 0.7663f, 0.7685f, 0.7709f, 0.7734f, 0.7760f, 0.7787f,
				0.7816f, 0.7845f, 0.7875f, 0.7906f, 0.7939f, 0.7972f, 0.8005f, 0.8040f, 0.8075f, 0.8111f, 0.8148f,
				0.8185f, 0.8223f, 0.8262f, 0.8301f, 0.8340f, 0.8380f, 0.8420f, 0.8461f, 0.8501f, 0.8543f, 0.8584f,
				0.8625f, 0.8667f, 0.8708f, 0.8750f, 0.8792f, 0.8833f, 0.8875f, 0.8916f, 0.8957f, 0.8999f, 0.9039f,
				0.9080f, 0.9120f, 0.9160f, 0.9199f, 0.9238f, 0.9277f, 0.9315f, 0.9352f, 0.9389f, 0.9425f, 0.9460f,
				0.9495f, 0.9528f, 0.9561f, 0.9594f, 0.9625f, 0.9655f, 0.9685f, 0.9713f, 0.9740f, 0.9766f, 0.9791f,
				0.9815f, 0.9837f, 0.9859f, 0.9879f, 0.9897f, 0.9914f, 0.9930f, 0.9944f, 0.9957f, 0.9968f, 0.9978f,
				0.9986f, 0.9992f, 0.9996f, 0.9999f, 1.0000f
			};

			[XmlElement("speedFactor")]
			public float SpeedFactor = 1.0f;

			/// <summary>
			/// XmlSerializer needs this parameterless constructor; all fields keep the initializer
			/// defaults.
			/// </summary>
			public AdvanceSetup()
			{
				// no-op
			}

			/// <summary>
			/// Copies five fields; SpeedLimitKnots is not among them. Both tables are shared with
			/// the GS object by reference.
			/// </summary>
			public AdvanceSetup(GSBoatConfig.AdvanceSetup advance)
			{
				if (advance == null)
					return;

				BaseAccelerationDamping = advance.BaseAccelerationDamping;
				BaseDecelerationDamping = advance.BaseDecelerationDamping;
				AccelerationDampingRatioOverTwa = advance.AccelerationDampingRatioOverTwa;
				DecelerationDampingRatioOverTwa = advance.DecelerationDampingRatioOverTwa;
				SpeedFactor = advance.SpeedFactor;
			}

			/// <summary>
			/// Uses the same array-writing pattern as RotationSetup. speedFactor closes the object.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat("\"baseAccelerationDamping\" : {0}, \"baseDecelerationDamping\" : {1}, \"accelerationDampingRatioOverTwa\" : [", BaseAccelerationDamping, BaseDecelerationDamping);

				int num = (AccelerationDampingRatioOverTwa != null ? AccelerationDampingRatioOverTwa.Length : 0);
				for (int i = 0; i < num; ++i)
				{
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", AccelerationDampingRatioOverTwa[i]);
					}
					else
					{
						json.Append(AccelerationDampingRatioOverTwa[i]);
					}
				}
				json.Append("], \"decelerationDampingRatioOverTwa\" : [");

				num = (DecelerationDampingRatioOverTwa != null ? DecelerationDampingRatioOverTwa.Length : 0);
				for (int i = 0; i < num; ++i)
				{
					if (i < num - 1)
					{
						json.AppendFormat("{0}, ", DecelerationDampingRatioOverTwa[i]);
					}
					else
					{
						json.Append(DecelerationDampingRatioOverTwa[i]);
					}
				}
				json.AppendFormat("], \"speedFactor\" : {0}", SpeedFactor);
				return json.Append(" }").ToString();
			}
		}

		/// <summary>
		/// Drift values: two dampings, a speed threshold, a maximum speed and a reference wind
		/// speed.
		/// </summary>
		[Serializable]
		public class DriftSetup
		{
			[XmlElement("accelerationDamping")]
			public float AccelerationDamping = 1.0f;

			[XmlElement("decelerationDamping")]
			public float DecelerationDamping = 1.0f;

			[XmlElement("speedKnotsThreshold")]
			public float SpeedKnotsThreshold = 1.2f;

			[XmlElement("maxSpeedKnots")]
			public float MaxSpeedKnots = 0.8f;

			[XmlElement("windSpeedReferenceKnots")]
			public float WindSpeedReferenceKnots = 20f;

			/// <summary>
			/// XmlSerializer needs this parameterless constructor; all fields keep the initializer
			/// defaults.
			/// </summary>
			public DriftSetup()
			{
				// no-op
			}

			/// <summary>
			/// Copies all five fields. On null, the defaults stay.
			/// </summary>
			public DriftSetup(GSBoatConfig.DriftSetup drift)
			{
				if (drift == null)
					return;

				AccelerationDamping = drift.AccelerationDamping;
				DecelerationDamping = drift.DecelerationDamping;
				SpeedKnotsThreshold = drift.SpeedKnotsThreshold;
				MaxSpeedKnots = drift.MaxSpeedKnots;
				WindSpeedReferenceKnots = drift.WindSpeedReferenceKnots;
			}

			/// <summary>
			/// All values are numbers, so none are quoted.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat(
					"\"accelerationDamping\" : {0}, \"decelerationDamping\" : {1}, \"speedKnotsThreshold\" : {2}, \"maxSpeedKnots\" : {3}, \"windSpeedReferenceKnots\" : {4}",
					AccelerationDamping, DecelerationDamping, SpeedKnotsThreshold, MaxSpeedKnots, WindSpeedReferenceKnots
				);
				return json.Append(" }").ToString();
			}
		}

		/// <summary>
		/// Fly values: a speed threshold, a height and an acceleration damping.
		/// </summary>
		[Serializable]
		public class FlySetup
		{
			/// <summary>
			/// Has no initializer, so it is 0 unless XML or GS data sets it. This makes it the only
			/// FlySetup field without a non-zero default.
			/// </summary>
			[XmlElement("speedKnotsThreshold")]
			public float SpeedKnotsThreshold;

			[XmlElement("heightMeters")]
			public float HeightMeters = 0.8f;

			[XmlElement("accelerationDamping")]
			public float AccelerationDamping = 2f;

			/// <summary>
			/// XmlSerializer needs this parameterless constructor. Here SpeedKnotsThreshold stays 0
			/// and the other two fields keep their defaults.
			/// </summary>
			public FlySetup()
			{
				// no-op
			}

			/// <summary>
			/// Copies all three fields. On null, SpeedKnotsThreshold stays 0 and the other two keep
			/// their defaults.
			/// </summary>
			public FlySetup(GSBoatConfig.FlySetup fly)
			{
				if (fly == null)
					return;
				
				SpeedKnotsThreshold = fly.SpeedKnotsThreshold;
				HeightMeters = fly.HeightMeters;
				AccelerationDamping = fly.AccelerationDamping;
			}

			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat(
					"\"speedKnotsThreshold\" : {0}, \"heightMeters\" : {1}, \"accelerationDamping\" : {2}",
					SpeedKnotsThreshold, HeightMeters, AccelerationDamping
				);
				return json.Append(" }").ToString();
			}
		}

		/// <summary>
		/// Step sizes for upgrades to upwind speed, downwind speed, rotation speed and sail switch
		/// time.
		/// </summary>
		[Serializable]
		public class UpgradeSetup
		{
			[XmlElement("boatAdvSpeedUpwindModStep")]
			public float BoatAdvSpeedUpwindModStep = 0.0025f;

			[XmlElement("boatAdvSpeedDownwindModStep")]
			public float BoatAdvSpeedDownwindModStep = 0.0025f;

			[XmlElement("boatRotSpeedModStep")]
			public float BoatRotSpeedModStep = 0.025f;

			[XmlElement("boatSailSwitchTimeModStep")]
			public float BoatSailSwitchTimeModStep = 0.1f;

			/// <summary>
			/// XmlSerializer needs this parameterless constructor; all four step sizes keep the
			/// initializer defaults.
			/// </summary>
			public UpgradeSetup()
			{
				// no-op
			}

			/// <summary>
			/// Copies all four step sizes. On null, the defaults 0.0025, 0.0025, 0.025 and 0.1
			/// stay.
			/// </summary>
			public UpgradeSetup(GSBoatConfig.UpgradeSetup upgrade)
			{
				if (upgrade == null)
					return;
				
				BoatAdvSpeedUpwindModStep = upgrade.BoatAdvSpeedUpwindModStep;
				BoatAdvSpeedDownwindModStep = upgrade.BoatAdvSpeedDownwindModStep;
				BoatRotSpeedModStep = upgrade.BoatRotSpeedModStep;
				BoatSailSwitchTimeModStep = upgrade.BoatSailSwitchTimeModStep;
			}

			/// <summary>
			/// Writes the four step sizes as bare numbers, in the same order as the fields are
			/// declared.
			/// </summary>
			public override string ToString()
			{
				var json = new StringBuilder("{ ");
				json.AppendFormat(
					"\"boatAdvSpeedUpwindModStep\" : {0}, \"boatAdvSpeedDownwindModStep\" : {1}, \"boatRotSpeedModStep\" : {2}, \"boatSailSwitchTimeModStep\" : {3}",
					BoatAdvSpeedUpwindModStep, BoatAdvSpeedDownwindModStep, BoatRotSpeedModStep, BoatSailSwitchTimeModStep
				);
				return json.Append(" }").ToString();
			}
		}
	}
}
