/*
 * Converts a boat configuration between three forms: a BoatConfig object, JSON-style dictionaries
 * (Dictionary<string, object> holding List<object> arrays), and JSON text built by hand.
 * GSBoatConfig holds ten section objects, and most section classes share one set of members: a
 * constructor that can fill defaults, copy constructors from the BoatConfig counterpart and from
 * their own type, FromDefault, FromJsonDict, and a ToString that writes the section as JSON.
 * FromJsonDict reads keys one at a time and puts a hard-coded default in place of most keys that
 * are missing, null or unparsable, so partial input still gives a complete configuration.
 * GeneralSetup has to be built before OutlineSetup, because the outline scales its points by
 * General.VisualScaling and caches the scaled copies. ToJson joins the sections' ToString output
 * under the same keys that FromJsonDict reads.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using AlvaRen.Common.Config;

/// <summary>
/// Client-side configuration of the boat, basically the serialized data structure retrieved from GameSparks, transformed into a C# compatible object.<br/>
/// GameSparks cannot handle arbitrary types, hence the need for a separate data structure.<br/>
/// Inner structures are wrapped within their own class instance to facilitate the editing of values through the Unity Editor inspector.<br/>
/// Client-side only!
/// </summary>
[Serializable]
public class GSBoatConfig
{
    /// <summary>
    /// Built first by every constructor and loader in this class, because OutlineSetup takes its
    /// point scale from General.VisualScaling when it is created.
    /// </summary>
    public GeneralSetup General;
    /// <summary>
    /// Holds the raw outline points plus cached copies scaled by the VisualScaling that was current
    /// when the outline was built. Changing General.VisualScaling later does not rescale this
    /// outline.
    /// </summary>
    public OutlineSetup Outline;
    /// <summary>
    /// Jib and gennaker polars plus sail-switch and flap settings. Only FromDefault and
    /// FromJsonDict guarantee that Jib and Gennaker are non-null after loading.
    /// </summary>
    public SailsSetup Sails;
    public PenaltySetup Penalty;
    public TrimSetup Trim;
    public RotationSetup Rotation;
    public AdvanceSetup Advance;
    public DriftSetup Drift;
    public FlySetup Fly;
    public UpgradeSetup Upgrade;

    // ------------------------------------------------------------------------------------------------------------

    public GSBoatConfig() { }

    // ------------------------------------------------------------------------------------------------------------

    public GSBoatConfig(BoatConfig config)
    {
        // With a null config every section field stays null. ToJson and ToString then throw
        // NullReferenceException until FromDefault or FromJsonDict fills the sections.
        if (config != null)
        {
            // Must run before the Outline line: OutlineSetup reads General.VisualScaling, and
            // reading it while General is still null would throw.
            General = new GeneralSetup(config.General);
            // The scale passed here is multiplied into every outline point. With VisualScaling
            // 0.5, the point (0.57, -2.05) is cached as (0.285, -1.025).
            Outline = new OutlineSetup(config.Outline, General.VisualScaling);
            // Each section constructor copies its BoatConfig counterpart field by field. A null
            // counterpart leaves that section with its type defaults (zeros and nulls), not with
            // FromDefault values.
            Sails = new SailsSetup(config.Sails);
            Penalty = new PenaltySetup(config.Penalty);
            Trim = new TrimSetup(config.Trim);
            Rotation = new RotationSetup(config.Rotation);
            Advance = new AdvanceSetup(config.Advance);
            Drift = new DriftSetup(config.Drift);
            Fly = new FlySetup(config.Fly);
            Upgrade = new UpgradeSetup(config.Upgrade);
        }
    }

    // ------------------------------------------------------------------------------------------------------------

    public GSBoatConfig(GSBoatConfig config)
    {
        // Copy constructor. Each section is rebuilt through its own copy constructor, so the
        // section objects and outline Coord lists are new. The float arrays (VPP polars, trim and
        // damping ratios) are assigned by reference and stay shared with the source.
        if (config != null)
        {
            // If config.General is null, this yields a GeneralSetup with VisualScaling 0, and the
            // Outline built on the next line then caches every scaled point as (0, 0).
            General = new GeneralSetup(config.General);
            // The copy rescales from the copied General.VisualScaling and not from the source
            // outline's private scale. If the two had drifted apart, the copy's scaled points
            // follow VisualScaling.
            Outline = new OutlineSetup(config.Outline, General.VisualScaling);
            Sails = new SailsSetup(config.Sails);
            Penalty = new PenaltySetup(config.Penalty);
            Trim = new TrimSetup(config.Trim);
            Rotation = new RotationSetup(config.Rotation);
            Advance = new AdvanceSetup(config.Advance);
            Drift = new DriftSetup(config.Drift);
            Fly = new FlySetup(config.Fly);
            Upgrade = new UpgradeSetup(config.Upgrade);
        }
    }

    // ------------------------------------------------------------------------------------------------------------

    public static BoatConfig FromGSResponse(GSBoatConfig gs)
    {
        // Delegates to the BoatConfig constructor that takes a GSBoatConfig; this class adds no
        // logic of its own here.
        return new BoatConfig(gs);
    }

    // ------------------------------------------------------------------------------------------------------------

    public static GSBoatConfig ToGSBoatConfig(BoatConfig config)
    {
        // Same as calling the BoatConfig constructor above. A null config gives an instance whose
        // sections are all null.
        return new GSBoatConfig(config);
    }

    // ------------------------------------------------------------------------------------------------------------

    public GSBoatConfig FromDefault()
    {
        // Overwrites every section of this instance with fresh default objects and returns this,
        // so new GSBoatConfig().FromDefault() yields a complete configuration in one expression.
        General = new GeneralSetup(true);
        // The 0.5 scale is written as a literal and is not read from General.VisualScaling. It
        // matches GeneralSetup's default today, but changing one default does not change the
        // other.
        Outline = new OutlineSetup(true, 0.5f);
        Sails = new SailsSetup(true);
        Penalty = new PenaltySetup(true);
        Trim = new TrimSetup(true);
        Rotation = new RotationSetup(true);
        Advance = new AdvanceSetup(true);
        Drift = new DriftSetup(true);
        Fly = new FlySetup(true);
        Upgrade = new UpgradeSetup(true);
        return this;
    }

    // ------------------------------------------------------------------------------------------------------------

    public GSBoatConfig FromJsonDict(Dictionary<string, object> dictRoot)
    {
        // Set the default value of each field independently.
        if (dictRoot == null)
        {
            // A null root gives the same result as FromDefault: every section gets its hard-coded
            // defaults.
            return FromDefault();
        }
        else
        {
            // Pattern for every section: if the key exists, its value is cast with as. A value
            // that is not a dictionary becomes null, and the section's FromJsonDict(null) falls
            // back to its defaults. A missing key builds the default section directly. The out
            // variable o is declared once here and reused by every later line.
            General = dictRoot.TryGetValue("general", out object o) ? new GeneralSetup().FromJsonDict(o as Dictionary<string, object>) : new GeneralSetup(true);
            // Runs after General so that General.VisualScaling, whether parsed or defaulted, is
            // the scale applied to the parsed outline points. The constructor is called with false
            // so that default points aren't built only to be replaced.
            Outline = dictRoot.TryGetValue("outline", out o) ? new OutlineSetup(false, General.VisualScaling).FromJsonDict(o as Dictionary<string, object>) : new OutlineSetup(true, General.VisualScaling);
            // SailsSetup.FromJsonDict handles bad jib or gennaker entries itself by substituting
            // the default sails, so a broken sail entry never leaves Sails null.
            Sails = dictRoot.TryGetValue("sails", out o) ? new SailsSetup().FromJsonDict(o as Dictionary<string, object>) : new SailsSetup(true);
            Penalty = dictRoot.TryGetValue("penalty", out o) ? new PenaltySetup().FromJsonDict(o as Dictionary<string, object>) : new PenaltySetup(true);
            Trim = dictRoot.TryGetValue("trim", out o) ? new TrimSetup().FromJsonDict(o as Dictionary<string, object>) : new TrimSetup(true);
            Rotation = dictRoot.TryGetValue("rotation", out o) ? new RotationSetup().FromJsonDict(o as Dictionary<string, object>) : new RotationSetup(true);
            Advance = dictRoot.TryGetValue("advance", out o) ? new AdvanceSetup().FromJsonDict(o as Dictionary<string, object>) : new AdvanceSetup(true);
            Drift = dictRoot.TryGetValue("drift", out o) ? new DriftSetup().FromJsonDict(o as Dictionary<string, object>) : new DriftSetup(true);
            Fly = dictRoot.TryGetValue("fly", out o) ? new FlySetup().FromJsonDict(o as Dictionary<string, object>) : new FlySetup(true);
            Upgrade = dictRoot.TryGetValue("upgrade", out o) ? new UpgradeSetup().FromJsonDict(o as Dictionary<string, object>) : new UpgradeSetup(true);

            // Returns this for chaining. Section objects from a previous load are replaced, not
            // merged.
            return this;
        }
    }

    // ------------------------------------------------------------------------------------------------------------

    public string ToJson()
    {
        // Builds the JSON text by hand from each section's ToString. Every section must be
        // non-null here, which holds after FromDefault or FromJsonDict but not after a constructor
        // given null.
        StringBuilder build = new StringBuilder("{ ");

        // Writes BoatId a second time at the top level as "_id". FromJsonDict does not read "_id",
        // so on reload the boat id comes only from general.boatId.
        build.AppendFormat("\"_id\" : {0},", General.BoatId);

        build.AppendFormat("\"general\" : {0}, ", General.ToString());
        build.AppendFormat("\"outline\" : {0}, ", Outline.ToString());
        build.AppendFormat("\"sails\" : {0}, ", Sails.ToString());
        build.AppendFormat("\"penalty\" : {0}, ", Penalty.ToString());
        build.AppendFormat("\"trim\" : {0}, ", Trim.ToString());
        build.AppendFormat("\"rotation\" : {0}, ", Rotation.ToString());
        build.AppendFormat("\"advance\" : {0}, ", Advance.ToString());
        build.AppendFormat("\"drift\" : {0}, ", Drift.ToString());
        build.AppendFormat("\"fly\" : {0}, ", Fly.ToString());
        // The last section is appended without the ", " separator that the earlier AppendFormat
        // patterns end with, so no trailing comma comes before the closing brace.
        build.AppendFormat("\"upgrade\" : {0}", Upgrade.ToString());
        return build.Append(" }").ToString();
    }

    // -----------------------------------------------------------------------------------------------------

    public override string ToString()
    {
        // ToString is the JSON text itself, so logging or string interpolation of a GSBoatConfig
        // gives the full serialized configuration.
        return ToJson();
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// General parameters section of the boat's configuration.
    /// </summary>
    [Serializable]
    public class GeneralSetup
    {
        /// <summary>
        /// Engine logic iteration/step duration, in milliseconds.
        /// </summary>
        public long EngineStepMs;

        /// <summary>
        /// Boat's hull length, in meters.
        /// </summary>
        public float HullLengthMeters;

        /// <summary>
        /// Boat's hull width, in meters.
        /// </summary>
        public float HullWidthMeters;

        /// <summary>
        /// Id of the boat, valid id, maps to values of enum "BoatAssetDef".
        /// </summary>
        public int BoatId;

        /// <summary>
        /// The boat will be scaled by this value to match the in-game 3D scene.
        /// </summary>
        public float VisualScaling;

        /// <summary>
        /// Display name of the boat.
        /// </summary>
        public string Name;

        /// <summary>
        /// Tag of the boat in Unity, must verify the enum from class "Role" in DevUtilCustom.
        /// </summary>
        public string UnityTag;

        /// <summary>
        /// Prefab name of the boat in Unity.
        /// </summary>
        public string UnityPrefabName;

        /// <summary>
        /// Maximum stern length percentage.<br/>
        /// </summary>
        public float SternMaxPercent;

        // -------------------------------------------------------------------

        public int TrainingChallengeId;

        // -------------------------------------------------------------------

        public int PrivateChallengeId;

        // -------------------------------------------------------------------

        public int MatchRaceCourseId;

        // -------------------------------------------------------------------

        public GeneralSetup(bool shouldSetDefaultValues = false)
        {
            // With false, every field keeps its type default (0 or null). Callers that want usable
            // values pass true or call FromDefault or FromJsonDict afterwards.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        public GeneralSetup(BoatConfig.GeneralSetup general)
        {
            // Copies the BoatConfig general section. TrainingChallengeId and PrivateChallengeId
            // are not assigned here, so they remain 0 in the result.
            if (general != null)
            {
                EngineStepMs = general.EngineStepMs;
                HullLengthMeters = general.HullLengthMeters;
                HullWidthMeters = general.HullWidthMeters;
                BoatId = general.BoatId;
                VisualScaling = general.VisualScaling;
                Name = general.Name;
                UnityTag = general.UnityTag;
                UnityPrefabName = general.UnityPrefabName;
                SternMaxPercent = general.SternMaxPercent;
                MatchRaceCourseId = general.MatchRaceCourseId;
            }
        }

        // -------------------------------------------------------------------

        public GeneralSetup(GSBoatConfig.GeneralSetup general)
        {
            // Copy constructor from the same type. All twelve fields are copied, and strings are
            // shared by reference, which is harmless since strings are immutable.
            if (general != null)
            {
                EngineStepMs = general.EngineStepMs;
                HullLengthMeters = general.HullLengthMeters;
                HullWidthMeters = general.HullWidthMeters;
                BoatId = general.BoatId;
                VisualScaling = general.VisualScaling;
                Name = general.Name;
                UnityTag = general.UnityTag;
                UnityPrefabName = general.UnityPrefabName;
                SternMaxPercent = general.SternMaxPercent;
                TrainingChallengeId = general.TrainingChallengeId;
                PrivateChallengeId = general.PrivateChallengeId;
                MatchRaceCourseId = general.MatchRaceCourseId;
            }
        }

        // -------------------------------------------------------------------

        public float VisualHullLengthMeters
        {
            get
            {
                // Hull length in scene units. With the defaults, 6.24 m × 0.5 gives 3.12.
                return HullLengthMeters * VisualScaling;
            }
        }

        // -------------------------------------------------------------------

        public float SternMaxLen
        {
            get
            {
                // Maximum stern length derived from the scaled hull. With the defaults, 3.12 ×
                // 0.12 gives 0.3744. It is recomputed on every read, so it follows later changes
                // to HullLengthMeters, VisualScaling or SternMaxPercent.
                return VisualHullLengthMeters * SternMaxPercent;
            }
        }

        // -------------------------------------------------------------------

        public GeneralSetup FromDefault()
        {
            // FromJsonDict below uses these same fallback values one field at a time, so a default
            // changed here also needs changing there to keep both paths in line.
            EngineStepMs = 33;

            HullLengthMeters = 6.24f;
            HullWidthMeters = 2.25f;

            BoatId = 50;
            VisualScaling = 0.5f;
            Name = "J70";
            UnityTag = "j70";

            UnityPrefabName = "j70";

            SternMaxPercent = 0.12f;

            TrainingChallengeId = 0;
            PrivateChallengeId = 0;
            MatchRaceCourseId = 12;

            return this;
        }

        // -------------------------------------------------------------------

        public GeneralSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary (missing "general" key or a non-dictionary value) gives the full
            // default set.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // TryParse writes straight into the field. On failure it stores 0, and the block
                // then replaces that with the default. For example, "engineStepMs": "fast" ends as
                // 33, and a missing key also ends as 33. The value is parsed from o.ToString(), so
                // both numeric and string JSON values are accepted.
                if (!dictRoot.TryGetValue("engineStepMs", out object o) || o == null || !long.TryParse(o.ToString(), out EngineStepMs))
                {
                    EngineStepMs = 33;
                }

                if (!dictRoot.TryGetValue("hullLengthMeters", out o) || o == null || !float.TryParse(o.ToString(), out HullLengthMeters))
                {
                    HullLengthMeters = 6.24f;
                }

                if (!dictRoot.TryGetValue("hullWidthMeters", out o) || o == null || !float.TryParse(o.ToString(), out HullWidthMeters))
                {
                    HullWidthMeters = 2.25f;
                }

                // Parsed as an integer from text. A value whose text is "50.5" fails int.TryParse
                // and falls back to 50 rather than being truncated.
                if (!dictRoot.TryGetValue("boatId", out o) || o == null || !int.TryParse(o.ToString(), out BoatId))
                {
                    BoatId = 50;
                }

                if (!dictRoot.TryGetValue("visualScaling", out o) || o == null || !float.TryParse(o.ToString(), out VisualScaling))
                {
                    VisualScaling = 0.5f;
                }

                // Assigns Name inside the condition and then tests its length, so an empty string
                // is replaced by "J70". A non-empty value, even all spaces, is kept as is.
                if (!dictRoot.TryGetValue("name", out o) || o == null || (Name = o.ToString()).Length == 0)
                {
                    Name = "J70";
                }

                if (!dictRoot.TryGetValue("unityTag", out o) || o == null || (UnityTag = o.ToString()).Length == 0)
                {
                    UnityTag = "j70";
                }

                if (!dictRoot.TryGetValue("unityPrefabName", out o) || o == null || (UnityPrefabName = o.ToString()).Length == 0)
                {
                    UnityPrefabName = "j70";
                }

                if (!dictRoot.TryGetValue("sternMaxPercent", out o) || o == null || !float.TryParse(o.ToString(), out SternMaxPercent))
                {
                    SternMaxPercent = 0.12f;
                }

                // Both challenge ids default to 0 when missing or unparsable. MatchRaceCourseId
                // below defaults to 12.
                if (!dictRoot.TryGetValue("trainingChallengeId", out o) || o == null || !int.TryParse(o.ToString(), out TrainingChallengeId))
                {
                    TrainingChallengeId = 0;
                }

                if (!dictRoot.TryGetValue("privateChallengeId", out o) || o == null || !int.TryParse(o.ToString(), out PrivateChallengeId))
                {
                    PrivateChallengeId = 0;
                }

                if (!dictRoot.TryGetValue("matchRaceCourseId", out o) || o == null || !int.TryParse(o.ToString(), out MatchRaceCourseId))
                {
                    MatchRaceCourseId = 12;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Strings are wrapped in quotes and numbers are written bare. The argument order
            // differs from the key order in the format string, so a new key needs its index
            // placeholder and its argument added in matching positions.
            build.AppendFormat("\"engineStepMs\" : {0}, \"boatId\" : {1}, \"name\" : \"{2}\", \"hullLengthMeters\" : {3}, \"hullWidthMeters\" : {4}, \"visualScaling\" : {5}, \"unityTag\" : \"{6}\", \"unityPrefabName\" : \"{7}\", \"sternMaxPercent\" : {8}, \"trainingChallengeId\" : {9}, \"privateChallengeId\" : {10}, \"matchRaceCourseId\" : {11}"
                , EngineStepMs, BoatId, Name, HullLengthMeters, HullWidthMeters, VisualScaling, UnityTag, UnityPrefabName, SternMaxPercent, TrainingChallengeId, PrivateChallengeId, MatchRaceCourseId);
            return build.Append(" }").ToString();
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// GameSparks serializes boat outline points under the form [[x1, y1], [x2, y2]]<br/>
    /// Let us be unity compatible for deserialization by converting to this.
    /// </summary>
    [Serializable]
    public class Coord
    {
        /// <summary>
        /// Lower-case x and y match both the JSON keys read by FromJsonDict and the member names of
        /// Unity's Vector2.
        /// </summary>
        public float x;
        public float y;

        // -------------------------------------------------------------------

        public Coord()
        {
            x = 0.0f;
            y = 0.0f;
        }

        /// <summary>
        /// Copies the two components out of the Vector2 struct. The Coord is independent of the
        /// vector afterwards.
        /// </summary>
        public Coord(Vector2 vector)
        {
            x = vector.x;
            y = vector.y;
        }

        public Coord(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// A missing or unparsable coordinate keeps its previous value, which is 0 for a new Coord.
        /// An entry that is not a JSON object keeps both.
        /// </summary>
        public Coord FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary, such as an array entry that isn't a JSON object, returns this
            // unchanged, so a new Coord stays at (0, 0).
            if (dictRoot == null)
            {
                return this;
            }
            object o = null;
            // A missing or null "x" leaves x untouched.
            if (dictRoot.TryGetValue("x", out o) && o != null)
            {
                // The result of TryParse is ignored, but TryParse still writes its out argument.
                // Text that fails to parse therefore sets x to 0 rather than keeping the earlier
                // value.
                float.TryParse(o.ToString(), out x);
            }
            if (dictRoot.TryGetValue("y", out o) && o != null)
            {
                float.TryParse(o.ToString(), out y);
            }

            return this;
        }

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Writes the point as a JSON object with keys "x" and "y", the form that FromJsonDict
            // reads back.
            build.AppendFormat("\"x\" : {0}, \"y\" : {1}", x, y);
            return build.Append(" }").ToString();
        }
    }

    /// <summary>
    /// Boat outline section of the boat's configuration.<br/>
    /// Mainly consists of two lists of 2D points, these are the boat's outline points, which are used to update the boat's hitbox, both for collision and tap detection.
    /// </summary>
    [Serializable]
    public class OutlineSetup
    {
        /// <summary>
        /// List of points for the boat's outline when sailing into the wind.<br/>
        /// Cannot be null at the end of initialization.
        /// </summary>
        public List<Coord> PointsUpwind;

        /// <summary>
        /// List of points for the boat's outline when sailing at a TWA roughly perpendicular to the boat's heading.<br/>
        /// Cannot be null at the end of initialization.
        /// </summary>
        public List<Coord> PointsDownwind;

        /// <summary>
        /// Cache of PointsUpwind multiplied by m_scale, rebuilt by the constructors, FromDefault
        /// and FromJsonDict, or lazily by the PointsUpwindScaled getter when it is null. Editing
        /// PointsUpwind afterwards does not refresh it.
        /// </summary>
        private List<Coord> m_pointsUpwindScaled;

        private List<Coord> m_pointsDownwindScaled;

        /// <summary>
        /// Multiplier for the scaled point lists. Every constructor overwrites it with the caller's
        /// value, normally General.VisualScaling.
        /// </summary>
        private float m_scale = 0.5f;

        // -------------------------------------------------------------------

        public OutlineSetup(bool shouldSetDefaultValues = false, float scale = 0.5f)
        {
            // The scale is stored before FromDefault runs, so the default points are scaled by the
            // caller's value and not by the 0.5 initializer.
            m_scale = scale;
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        public OutlineSetup(BoatConfig.OutlineSetup outline, float scale)
        {
            // Scale is set first because both the FromDefault branch and the copy branch end by
            // rebuilding the scaled caches with it.
            m_scale = scale;

            // A null BoatConfig outline falls back to the hard-coded default hull points.
            if (outline == null)
            {
                FromDefault();
            }
            else
            {
                // Copies the upwind points from the BoatConfig outline. A null or empty list
                // leaves PointsUpwind null, and the scaled cache then becomes an empty list.
                List<XmlVector2D> list = outline.PointsUpwind;
                int count = list == null ? 0 : list.Count;
                if (count > 0)
                {
                    PointsUpwind = new List<Coord>();
                    XmlVector2D pt = null;
                    for (int i = 0; i < count; i++)
                    {
                        // Null entries in the source list are skipped, so the result can be
                        // shorter than the source, and indices don't line up when any entry is
                        // null.
                        if ((pt = list[i]) != null)
                        {
                            // Each coordinate is cast to float and stored in a new Coord, so the
                            // result holds no references into the BoatConfig list.
                            PointsUpwind.Add(new Coord { x = (float)pt.x, y = (float)pt.y });
                        }
                    }
                }

                // The downwind list is handled separately. Unlike FromJsonDict, a missing downwind
                // list is not filled from the upwind one here.
                list = outline.PointsDownwind;
                count = list == null ? 0 : list.Count;
                if (count > 0)
                {
                    PointsDownwind = new List<Coord>();
                    XmlVector2D pt = null;
                    for (int i = 0; i < count; i++)
                    {
                        if ((pt = list[i]) != null)
                        {
                            PointsDownwind.Add(new Coord { x = (float)pt.x, y = (float)pt.y });
                        }
                    }
                }

                // Both caches are rebuilt from the points just copied, using m_scale set at the
                // top of this constructor.
                _RecalculateUpwindPointsScaled();
                _RecalculateDownwindPointsScaled();
            }
        }

        // -------------------------------------------------------------------

        public OutlineSetup(GSBoatConfig.OutlineSetup outline, float scale)
        {
            // Copy constructor. The scale comes from the caller, not from outline.m_scale, so a
            // copy can be rescaled while its raw points stay the same.
            m_scale = scale;

            if (outline == null)
            {
                FromDefault();
            }
            else
            {
                List<Coord> list = outline.PointsUpwind;
                int count = list == null ? 0 : list.Count;
                if (count > 0)
                {
                    PointsUpwind = new List<Coord>();
                    Coord pt = null;
                    for (int i = 0; i < count; i++)
                    {
                        if ((pt = list[i]) != null)
                        {
                            // A new Coord for every point, so later edits to the copy's points do
                            // not affect the source outline.
                            PointsUpwind.Add(new Coord { x = pt.x, y = pt.y });
                        }
                    }
                }

                list = outline.PointsDownwind;
                count = list == null ? 0 : list.Count;
                if (count > 0)
                {
                    PointsDownwind = new List<Coord>();
                    Coord pt = null;
                    for (int i = 0; i < count; i++)
                    {
                        if ((pt = list[i]) != null)
                        {
                            PointsDownwind.Add(new Coord { x = pt.x, y = pt.y });
                        }
                    }
                }

                _RecalculateUpwindPointsScaled();
                _RecalculateDownwindPointsScaled();
            }
        }

        // -------------------------------------------------------------------

        private static List<Coord> _DefaultPointsUpwind
        {
            get
            {
                // Returns a new list on each read, so callers can change the returned points
                // without changing the defaults. The last point repeats the first, closing the
                // outline, and the points on one side mirror the other across x = 0.
                return new List<Coord>()
                {
                    new Coord{ x = 0.0f, y = -3.47f },
                    new Coord{ x = 0.57f, y = -2.05f },
                    new Coord{ x = 0.81f, y = -0.6f },
                    new Coord{ x = 0.87f, y = 0.64f },
                    new Coord{ x = 0.82f, y = 1.63f },
                    new Coord{ x = 0.67f, y = 2.60f },
                    new Coord{ x = 0.52f, y = 3.46f },

                    new Coord{ x = -0.52f, y = 3.46f },
                    new Coord{ x = -0.67f, y = 2.60f },
                    new Coord{ x = -0.82f, y = 1.63f },
                    new Coord{ x = -0.87f, y = 0.64f },
                    new Coord{ x = -0.81f, y = -0.6f },
                    new Coord{ x = -0.57f, y = -2.05f },

                    new Coord{ x = 0.0f, y = -3.47f }
                };
            }
        }

        // -------------------------------------------------------------------

        private static List<Coord> _DefaultPointsDownwind
        {
            get
            {
                // Currently the same points as the upwind default, also built fresh on each read.
                return new List<Coord>()
                {
                    new Coord{ x = 0.0f, y = -3.47f },
                    new Coord{ x = 0.57f, y = -2.05f },
                    new Coord{ x = 0.81f, y = -0.6f },
                    new Coord{ x = 0.87f, y = 0.64f },
                    new Coord{ x = 0.82f, y = 1.63f },
                    new Coord{ x = 0.67f, y = 2.60f },
                    new Coord{ x = 0.52f, y = 3.46f },

                    new Coord{ x = -0.52f, y = 3.46f },
                    new Coord{ x = -0.67f, y = 2.60f },
                    new Coord{ x = -0.82f, y = 1.63f },
                    new Coord{ x = -0.87f, y = 0.64f },
                    new Coord{ x = -0.81f, y = -0.6f },
                    new Coord{ x = -0.57f, y = -2.05f },

                    new Coord{ x = 0.0f, y = -3.47f }
                };
            }
        }

        // -------------------------------------------------------------------

        public List<Coord> PointsUpwindScaled
        {
            get
            {
                // Lazy rebuild only when the cache is null. A non-null but stale cache is returned
                // as is.
                if (m_pointsUpwindScaled == null)
                {
                    _RecalculateUpwindPointsScaled();
                }
                // Returns the cached list itself, not a copy, so a caller that changes it changes
                // what every later caller sees.
                return m_pointsUpwindScaled;
            }
        }

        // -------------------------------------------------------------------

        public List<Coord> PointsDownwindScaled
        {
            get
            {
                if (m_pointsDownwindScaled == null)
                {
                    _RecalculateDownwindPointsScaled();
                }
                return m_pointsDownwindScaled;
            }
        }

        // -------------------------------------------------------------------

        private void _RecalculateUpwindPointsScaled()
        {
            // Replaces the cache with a new list, so references held from an earlier read keep the
            // old scaled values.
            m_pointsUpwindScaled = new List<Coord>();

            int count = PointsUpwind == null ? 0 : PointsUpwind.Count;
            for (int i = 0; i < count; i++) // Value type (float is struct) -> Copy value by default.
            {
                // Each component is multiplied by m_scale. With scale 0.5, (0.87, 0.64) becomes
                // (0.435, 0.32). A null entry in PointsUpwind would throw here, so points must be
                // non-null before recalculation.
                m_pointsUpwindScaled.Add(new Coord(PointsUpwind[i].x * m_scale, PointsUpwind[i].y * m_scale));
            }
        }

        // -------------------------------------------------------------------

        private void _RecalculateDownwindPointsScaled()
        {
            m_pointsDownwindScaled = new List<Coord>();

            int count = PointsDownwind == null ? 0 : PointsDownwind.Count;
            for (int i = 0; i < count; i++) // Value type (float is struct) -> Copy value by default.
            {
                m_pointsDownwindScaled.Add(new Coord(PointsDownwind[i].x * m_scale, PointsDownwind[i].y * m_scale));
            }
        }

        // -------------------------------------------------------------------

        public OutlineSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives the default outline, scaled by the m_scale already set by
            // the constructor.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Both lists are replaced with empty ones first, so points from any earlier load
                // are discarded and not appended to.
                PointsUpwind = new List<Coord>();
                PointsDownwind = new List<Coord>();

                // The flags record whether each key exists. A key whose array is empty still
                // counts as present, and then no copying from the other list happens.
                bool hasU = false, hasD = false;

                if (dictRoot.ContainsKey("pointsUpwind"))
                {
                    List<object> list = dictRoot["pointsUpwind"] as List<object>;
                    foreach (object o in list)
                    {
                        // Each array entry is expected to be an object with "x" and "y". An entry
                        // in the [x, y] array form is not a dictionary, so as returns null and the
                        // point is added as (0, 0).
                        PointsUpwind.Add(new Coord().FromJsonDict(o as Dictionary<string, object>));
                    }
                    hasU = true;
                }

                if (dictRoot.ContainsKey("pointsDownwind"))
                {
                    List<object> list = dictRoot["pointsDownwind"] as List<object>;
                    foreach (object o in list)
                    {
                        PointsDownwind.Add(new Coord().FromJsonDict(o as Dictionary<string, object>));
                    }
                    hasD = true;
                }

                // Fallback rules: if only one key exists, that list is copied into the other. If
                // neither exists, an error is logged and both lists stay empty, which leaves the
                // hitbox with no points.
                if (!hasD)
                {
                    if (hasU)
                    {
                        foreach (Coord vect in PointsUpwind)
                        {
                            // New Coord objects, so later changes to one list don't show up in the
                            // other.
                            PointsDownwind.Add(new Coord { x = vect.x, y = vect.y });
                        }
                    }
                    else
                    {
                        // Logs through Unity's Debug.LogError. Loading goes on with empty lists
                        // instead of defaults.
                        Debug.LogError("No outline set!");
                    }
                }
                else
                {
                    if (!hasU)
                    {
                        foreach (Coord vect in PointsDownwind)
                        {
                            PointsUpwind.Add(new Coord { x = vect.x, y = vect.y });
                        }
                    }
                    // Else: Both true.
                }

                // Rebuilt only after both lists are final, including any copy made by the fallback
                // above.
                _RecalculateUpwindPointsScaled();
                _RecalculateDownwindPointsScaled();

                return this;
            }
        }

        // -------------------------------------------------------------------

        public OutlineSetup FromDefault()
        {
            // Each default property returns a new list, so this outline owns its points.
            PointsUpwind = _DefaultPointsUpwind;
            PointsDownwind = _DefaultPointsDownwind;
            _RecalculateUpwindPointsScaled();
            _RecalculateDownwindPointsScaled();
            return this;
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            // Writes both lists as JSON arrays of Coord objects under the keys FromJsonDict reads.
            // A null list is written as an empty array.
            StringBuilder build = new StringBuilder("{ \"pointsUpwind\" : [");

            int count = PointsUpwind == null ? 0 : PointsUpwind.Count;
            string str = null;
            Coord cur = null;
            for (int i = 0; i < count; i++)
            {
                cur = PointsUpwind[i];
                // A null point is written as the literal null. On reload, FromJsonDict turns it
                // into a (0, 0) point.
                str = cur == null ? "null" : cur.ToString();
                // The separator goes after every element but the last. Three points give "a, b,
                // c".
                if (i < count - 1)
                {
                    build.AppendFormat("{0}, ", str);
                }
                else
                {
                    build.Append(str);
                }
            }

            build.Append("], \"pointsDownwind\" : [");

            count = PointsDownwind == null ? 0 : PointsDownwind.Count;
            for (int i = 0; i < count; i++)
            {
                cur = PointsDownwind[i];
                str = cur == null ? "null" : cur.ToString();
                if (i < count - 1)
                {
                    build.AppendFormat("{0}, ", str);
                }
                else
                {
                    build.Append(str);
                }
            }

            return build.Append("] }").ToString();
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// One complete sail setup for this boat.
    /// </summary>
    [Serializable]
    public class SailSetup
    {
        /// <summary>
        /// Sail type.
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// Names here are the exact text FromJsonDict parses for "type" and that ToString
            /// writes, so renaming a member changes the expected JSON value.
            /// </summary>
            Jib,
            Gennaker
        }

        // -------------------------------------------------------------------

        public Types Type;
        /// <summary>
        /// One polar per reference wind speed. The defaults hold one entry at 20 knots.
        /// </summary>
        public List<VppSetup> Vpps; // Velocity Prediction Program.

        // -------------------------------------------------------------------

        public SailSetup() { }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="sail"></param>
        public SailSetup(BoatConfig.SailSetup sail)
        {
            // A null source leaves Type at Jib, the enum's first value, and Vpps null.
            if (sail != null)
            {
                // Parses the BoatConfig type string by enum member name. Unknown text falls back
                // to Jib. Enum.TryParse also accepts numeric strings such as "1".
                if (!Enum.TryParse(sail.Type, out Type))
                {
                    Type = Types.Jib;
                }

                // Always creates a new list when the source is non-null, even if the source has no
                // polars, so Vpps is empty rather than null in that case.
                Vpps = new List<VppSetup>();
                int size = sail.Vpps == null ? 0 : sail.Vpps.Count;
                for (int i = 0; i < size; i++)
                {
                    // Each polar is copied through the VppSetup constructor that takes a
                    // BoatConfig polar.
                    Vpps.Add(new VppSetup(sail.Vpps[i]));
                }
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="sail"></param>
        public SailSetup(SailSetup sail)
        {
            // Copy constructor. It makes new VppSetup objects, but each one shares its speed array
            // with the source polar.
            if (sail != null)
            {
                Type = sail.Type;

                Vpps = new List<VppSetup>();
                int size = sail.Vpps == null ? 0 : sail.Vpps.Count;
                for (int i = 0; i < size; i++)
                {
                    Vpps.Add(new VppSetup(sail.Vpps[i]));
                }
            }
        }

        // -------------------------------------------------------------------

        public SailSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // Unlike most sections, this returns null for null or invalid input. The caller,
            // SailsSetup.FromJsonDict, treats null as the signal to use the default sail.
            if (dictRoot == null)
            {
                return null;
            }
            else
            {
                // A missing or unparsable "type" rejects the whole sail. Enum.TryParse without
                // ignoreCase needs the member name's exact casing, so "jib" fails and "Jib"
                // succeeds.
                if (!dictRoot.TryGetValue("type", out object o) || o == null || !Enum.TryParse(o.ToString(), out Type))
                {
                    return null;
                }

                List<object> list = new List<object>();
                int count = 0;

                // A missing "vpps" key, a value that isn't a list, or an empty list all reject the
                // sail.
                if (!dictRoot.TryGetValue("vpps", out o) || (list = o as List<object>) == null || (count = list.Count) == 0) // That's three operations..
                {
                    return null;
                }

                Vpps = new List<VppSetup>();
                VppSetup vpp = null;

                for (int i = 0; i < count; i++)
                {
                    // Invalid polars are dropped one by one. For example, with two entries where
                    // the second lacks "speedRefKnots", only the first is kept.
                    if ((vpp = new VppSetup().FromJsonDict(list[i] as Dictionary<string, object>)) != null)
                    {
                        Vpps.Add(vpp);
                    }
                }

                // If every polar was dropped, the sail is rejected. With one or more valid polars,
                // this instance is returned.
                return Vpps.Count <= 0 ? null : this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // The enum is formatted by name and quoted, for example "type" : "Gennaker", which
            // FromJsonDict parses back.
            build.AppendFormat("\"type\" : \"{0}\", \"vpps\" : [", Type);
            int count = Vpps == null ? 0 : Vpps.Count;
            VppSetup vpp = null;
            string str = null;
            for (int i = 0; i < count; i++)
            {
                vpp = Vpps[i];
                // A null polar is written as the literal null. On reload, as gives a null
                // dictionary and that entry is dropped.
                str = vpp == null ? "null" : vpp.ToString();
                if (i < count - 1)
                {
                    build.AppendFormat("{0}, ", str);
                }
                else
                {
                    build.Append(str);
                }
            }

            return build.Append("] }").ToString();
        }

        // ---------------------------------------------------------------

        /// <summary>
        /// VPP<br/>
        /// Contains one array of polar values, for a specific sail, at a certain wind speed, for different TWA, as a reference.<br/>
        /// One <c>SailSetup</c> can define as many different <c>VppSetup</c> as needed.
        /// </summary>
        [Serializable]
        public class VppSetup
        {
            /// <summary>
            /// Reference wind speed of this polar, in knots.
            /// </summary>
            public float SpeedRefKnots;

            /// <summary>
            /// Boat speed in knots for each TWA degree.<br/>
            /// Must have a size of <see cref="GSEngineConfig.Global.VppTwaByteSize"/> - <see cref="GSEngineConfig.Global.TWANegativePartByteSize"/>.<br/>
            /// </summary>
            [NonSerialized]
            public float[] SpeedKnotsOverTwaDegrees;

            // ---------------------------------------------------------------

            public VppSetup() { }

            // ---------------------------------------------------------------

            /// <summary>
            /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
            /// </summary>
            /// <param name="vpp"></param>
            public VppSetup(BoatConfig.SailSetup.VppSetup vpp)
            {
                // A null source leaves SpeedRefKnots at 0 and the array null.
                if (vpp != null)
                {
                    SpeedRefKnots = vpp.SpeedRefKnots;
                    // Only the array reference is assigned, so the element values are not
                    // duplicated here.
                    SpeedKnotsOverTwaDegrees = vpp.SpeedKnotsOverTwaDegrees;
                }
            }

            // ---------------------------------------------------------------

            /// <summary>
            /// Copy constructor.
            /// </summary>
            /// <param name="vpp"></param>
            public VppSetup(VppSetup vpp)
            {
                if (vpp != null)
                {
                    SpeedRefKnots = vpp.SpeedRefKnots;
                    // The array is shared with the source polar, so changing an element through
                    // either instance changes both.
                    SpeedKnotsOverTwaDegrees = vpp.SpeedKnotsOverTwaDegrees;
                }
            }

            // ---------------------------------------------------------------

            public VppSetup FromJsonDict(Dictionary<string, object> dictRoot)
            {
                // Returns null rather than defaults. SailSetup.FromJsonDict drops null results.
                if (dictRoot == null)
                {
                    return null;
                }
                else
                {
                    // The reference wind speed is required: missing, null or unparsable text
                    // rejects the whole polar.
                    if (!dictRoot.TryGetValue("speedRefKnots", out object o) || o == null || !float.TryParse(o.ToString(), out SpeedRefKnots))
                    {
                        return null;
                    }

                    List<object> list = new List<object>();
                    int count = 0;

                    // The speed array is required and must be non-empty. Its length is taken as it
                    // comes from the data and is not checked against any expected size.
                    if (!dictRoot.TryGetValue("speedKnotsOverTwaDegrees", out o) || (list = o as List<object>) == null || (count = list.Count) == 0) // That's three operations..
                    {
                        return null;
                    }

                    // A new array sized to the JSON list, replacing any earlier reference instead
                    // of writing into a shared array.
                    SpeedKnotsOverTwaDegrees = new float[count];
                    float fval;

                    for (int i = 0; i < count; i++)
                    {
                        // A null or unparsable element becomes 0. For example, [5.1, null, "x",
                        // 6.2] gives {5.1, 0, 0, 6.2}. The trim and damping arrays repeat the
                        // previous value instead.
                        SpeedKnotsOverTwaDegrees[i] = (o = list[i]) == null || !float.TryParse(o.ToString(), out fval) ? 0.0f : fval;
                    }

                    return this;
                }
            }

            // ---------------------------------------------------------------

            public override string ToString()
            {
                StringBuilder build = new StringBuilder("{ ");

                // Elements are written bare with ", " between them, giving a numeric JSON array
                // that FromJsonDict reads back.
                build.AppendFormat("\"speedRefKnots\" : {0}, \"speedKnotsOverTwaDegrees\" : [", SpeedRefKnots);
                int count = SpeedKnotsOverTwaDegrees == null ? 0 : SpeedKnotsOverTwaDegrees.Length;
                for (int i = 0; i < count; i++)
                {
                    if (i < count - 1)
                    {
                        build.AppendFormat("{0}, ", SpeedKnotsOverTwaDegrees[i]);
                    }
                    else
                    {
                        build.Append(SpeedKnotsOverTwaDegrees[i]);
                    }
                }

                return build.Append("] }").ToString();
            }
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// The boat's different sail configurations.<br/>
    /// Is almost the same as the <c>SailsSetup</c> from the <see cref="BoatConfig"/>. Except that:<br/>
    /// <br/>
    /// The <c>Vpp</c> values arrays are stored as <c>float</c> instead of <c>string</c>.<br/>
    /// For the Upwind &amp; Downwind sail setup, the <c>Vpp</c> is not an array but a <see cref="List{T}"/> of <c>Vpp</c> setups - one <c>Vpp</c> for each different <c>WS</c>.
    /// </summary>
    [Serializable]
    public class SailsSetup
    {
        /// <summary>
        /// Main jib.
        /// </summary>
        public SailSetup Jib;

        /// <summary>
        /// Gennaker.
        /// </summary>
        public SailSetup Gennaker;

        /// <summary>
        /// The boat has jib <b>AND</b> gennaker sails.
        /// </summary>
        public bool HasGennaker; // Some boats do not have a gennaker sail (mostly monohulls).

        /// <summary>
        /// Time required for the sail switch, in seconds. At maximum maneuver speed. See <see cref="RotationSetup.SpeedTresholdForManeuver"/>
        /// </summary>
        public float SailSwitchTimeS;

        /// <summary>
        /// Setup for the sail flapping.
        /// </summary>
        public SailFlapSetup Flap;

        // -------------------------------------------------------------------

        public SailsSetup(bool shouldSetDefaultValues = false)
        {
            // With false, Jib, Gennaker and Flap stay null and HasGennaker is false.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="sails"></param>
        public SailsSetup(BoatConfig.SailsSetup sails)
        {
            if (sails != null)
            {
                // Each sail is copied through SailSetup's BoatConfig constructor. A null source
                // sail gives a SailSetup with Type Jib and Vpps null, not a null reference.
                Jib = new SailSetup(sails.Jib);
                Gennaker = new SailSetup(sails.Gennaker);
                HasGennaker = sails.HasGennaker;
                // The flap section is copied unconditionally, so the BoatConfig sails must carry a
                // non-null Flap.
                Flap = new SailFlapSetup(sails.Flap);
                SailSwitchTimeS = sails.SailSwitchTimeS;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="sails"></param>
        public SailsSetup(SailsSetup sails)
        {
            if (sails != null)
            {
                // Copy constructor. Sails and flap settings are new objects, while the polar
                // arrays inside stay shared with the source.
                Jib = new SailSetup(sails.Jib);
                Gennaker = new SailSetup(sails.Gennaker);
                HasGennaker = sails.HasGennaker;
                // SailFlapSetup's copy constructor reads the source flap directly, so the source
                // must have a non-null Flap.
                Flap = new SailFlapSetup(sails.Flap);
                SailSwitchTimeS = sails.SailSwitchTimeS;
            }
        }

        // -------------------------------------------------------------------

        private static SailSetup _DefaultJib
        {
            get
            {
                // Built fresh on each read, so each configuration that falls back to the default
                // jib gets its own SailSetup and array.
                return new SailSetup
                {
                    Type = SailSetup.Types.Jib,

                    Vpps = new List<SailSetup.VppSetup>(new SailSetup.VppSetup[]
                    {
                        new SailSetup.VppSetup
                        {
                            // The default jib has a single polar, referenced to 20 knots of wind.
                            // Its speed values are indexed by TWA degree, starting below zero and
                            // rising to a maximum.
                            SpeedRefKnots = 20.0f,
                            // -------------------------------------------------------------------------------------
                            SpeedKnotsOverTwaDegrees = new float[]
                            {
                                -1.9211f, -1.8936f, -1.8366f, -1.7513f, -1.6388f, -1.5004f, -1.3373f, -1.1506f, -0.9417f, -0.7117f, -0.4618f, -0.1933f, 0.0928f, 0.395f, 0.7123f,
                                1.0435f, 1.3796f, 1.7022f, 2.0105f, 2.3047f, 2.5849f, 2.8512f, 3.1037f, 3.3427f, 3.5681f, 3.7802f, 3.979f, 4.1647f, 4.3374f, 4.4972f, 4.6443f,
                                4.7788f, 4.902f, 5.0193f, 5.1315f, 5.2386f, 5.3407f, 5.4379f, 5.5303f, 5.6181f, 5.7013f, 5.78f, 5.8543f, 5.9243f, 5.9902f, 6.052f, 6.1097f,
                                6.1636f, 6.2137f, 6.2601f, 6.3029f, 6.3422f, 6.3781f, 6.4107f, 6.4401f, 6.4664f, 6.4898f, 6.5102f, 6.5278f, 6.5427f, 6.555f, 6.5648f, 6.5722f,
                                6.5773f, 6.5801f, 6.5809f, 6.5797f, 6.5765f, 6.5715f, 6.5648f, 6.5565f, 6.5467f, 6.5355f, 6.5229f, 6.5091f, 6.4942f, 6.4783f, 6.4614f, 6.4437f,
                                6.4253f, 6.4063f, 6.3867f, 6.3668f, 6.3464f, 6.3259f, 6.3052f, 6.2845f, 6.2638f, 6.2433f, 6.2231f, 6.2032f, 6.1836f, 6.1641f, 6.1447f, 6.1253f,
                                6.1059f, 6.0866f, 6.0674f, 6.0482f, 6.029f, 6.01f, 5.991f, 5.972f, 5.9531f, 5.9343f, 5.9156f, 5.8969f, 5.8783f, 5.8598f, 5.8413f, 5.8229f,
                                5.8046f, 5.7864f, 5.7682f, 5.7501f, 5.7321f, 5.7142f, 5.6964f, 5.6786f, 5.661f, 5.6434f, 5.6259f, 5.6085f, 5.5912f, 5.574f, 5.5569f, 5.5399f,
                                5.523f, 5.5061f, 5.4894f, 5.4728f, 5.4563f, 5.4398f, 5.4235f, 5.4073f, 5.3912f, 5.3752f, 5.3593f, 5.3436f, 5.3279f, 5.3124f, 5.297f, 5.2816f,
                                5.2665f, 5.2514f, 5.2364f, 5.2216f, 5.2069f, 5.1923f, 5.1779f, 5.1636f, 5.1494f, 5.1353f, 5.1214f, 5.1076f, 5.0939f, 5.0804f, 5.067f, 5.0537f,
                                5.0406f, 5.0277f, 5.0148f, 5.0021f, 4.9896f, 4.9772f, 4.965f, 4.9529f, 4.9409f, 4.9291f, 4.9175f, 4.906f, 4.8947f, 4.8835f, 4.8725f, 4.8617f,
                                4.851f, 4.8404f, 4.8301f, 4.8199f, 4.8099f, 4.8f
                            }
                        }
                    })
                };
            }
        }

        // -------------------------------------------------------------------

        private static SailSetup _DefaultGennaker
        {
            get
            {
                // Same layout as the default jib, also built fresh on each read, with its own
                // single 20-knot polar.
                return new SailSetup
                {
                    Type = SailSetup.Types.Gennaker,

                    Vpps = new List<SailSetup.VppSetup>(new SailSetup.VppSetup[]
                    {
                        new SailSetup.VppSetup
                        {
                            SpeedRefKnots = 20.0f,
                            // -------------------------------------------------------------------------------------
                            SpeedKnotsOverTwaDegrees = new float[]
                            {
                                -2.2f, -2.1825f, -2.1617f, -2.1373f, -2.1091f, -2.0771f, -2.0409f, -2.0005f, -1.9556f, -1.906f, -1.8517f, -1.7923f, -1.7277f, -1.6578f, -1.5823f, -1.5011f, -1.414f,
                                -1.3208f, -1.2214f, -1.1154f, -1.0029f, -0.8835f, -0.7571f, -0.6236f, -0.4827f, -0.3342f, -0.1781f, -0.0143f, 0.1553f, 0.3302f, 0.5104f, 0.6955f, 0.8854f, 1.08f,
                                1.2789f, 1.4821f, 1.6894f, 1.9005f, 2.1152f, 2.3334f, 2.5549f, 2.7795f, 3.0069f, 3.2371f, 3.4698f, 3.7048f, 3.9419f, 4.181f, 4.4218f, 4.6642f, 4.908f, 5.1529f, 5.3988f,
                                5.6455f, 5.8929f, 6.1406f, 6.3886f, 6.6366f, 6.8844f, 7.1319f, 7.3789f, 7.6251f, 7.8704f, 8.1146f, 8.3575f, 8.5989f, 8.8386f, 9.0765f, 9.3123f, 9.5458f, 9.7769f,
                                10.0053f, 10.231f, 10.4536f, 10.673f, 10.889f, 11.1014f, 11.31f, 11.5147f, 11.7152f, 11.9113f, 12.1029f, 12.2898f, 12.4717f, 12.6486f, 12.8201f, 12.9861f, 13.1464f,
                                13.3009f, 13.4493f, 13.5914f, 13.7271f, 13.8561f, 13.9783f, 14.0935f, 14.2015f, 14.3021f, 14.395f, 14.4802f, 14.5574f, 14.6265f, 14.6872f, 14.7393f, 14.7827f,
                                14.8172f, 14.8425f, 14.8586f, 14.8651f, 14.8619f, 14.8489f, 14.8258f, 14.7932f, 14.7521f, 14.7028f, 14.6456f, 14.5808f, 14.5087f, 14.4297f, 14.3441f, 14.2521f,
                                14.1542f, 14.0505f, 13.9415f, 13.8274f, 13.7085f, 13.5852f, 13.4578f, 13.3266f, 13.1919f, 13.054f, 12.9133f, 12.77f, 12.6245f, 12.477f, 12.328f, 12.1777f, 12.0264f,
                                11.8744f, 11.7221f, 11.5698f, 11.4177f, 11.2662f, 11.1138f, 10.9596f, 10.8039f, 10.6469f, 10.489f, 10.3305f, 10.1717f, 10.0128f, 9.8542f, 9.6961f, 9.5389f, 9.3829f,
                                9.2283f, 9.0755f, 8.9248f, 8.7764f, 8.6306f, 8.4879f, 8.3483f, 8.2123f, 8.0802f, 7.9522f, 7.8287f, 7.7099f, 7.5961f, 7.4877f, 7.3849f, 7.2881f, 7.1975f, 7.1134f,
                                7.0361f, 6.966f, 6.9033f, 6.8484f, 6.8015f, 6.7629f, 6.7329f, 6.7118f, 6.7f
                            }
                        }
                    })
                };
            }
        }

        // -------------------------------------------------------------------

        private static SailFlapSetup _DefaulSailFlapSetup
        {
            get
            {
                // Same three thresholds that SailFlapSetup.FromDefault sets. Keep both places in
                // step when changing one.
                return new SailFlapSetup
                {
                    TwaDegreesThresholdUpwindGennaker = 20.0f,
                    TwaDegreesThresholdDownindGennaker = 160.0f,
                    TwaDegreesThresholdUpwindJib = 18.0f
                };
            }
        }

        // -------------------------------------------------------------------

        public SailsSetup FromDefault()
        {
            // HasGennaker defaults to true and a gennaker polar is always provided, so default
            // boats can switch sails.
            Jib = _DefaultJib;
            Gennaker = _DefaultGennaker;
            HasGennaker = true;
            SailSwitchTimeS = 2.5f;
            Flap = _DefaulSailFlapSetup;
            return this;
        }

        // ---------------------------------------------------------------

        public SailsSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives both default sails, default flap thresholds, HasGennaker
            // true and a switch time of 2.5 s.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Jib is assigned inside the condition. If SailSetup.FromJsonDict rejects the
                // entry and returns null, the test succeeds and the default jib replaces it, so
                // Jib is never left null.
                if (!dictRoot.TryGetValue("jib", out object o) || o == null || (Jib = new SailSetup().FromJsonDict(o as Dictionary<string, object>)) == null)
                {
                    Jib = _DefaultJib;
                }

                // Same fallback as the jib. A rejected or missing gennaker entry is replaced by
                // the default gennaker, even when hasGennaker is false.
                if (!dictRoot.TryGetValue("gennaker", out o) || o == null || (Gennaker = new SailSetup().FromJsonDict(o as Dictionary<string, object>)) == null)
                {
                    Gennaker = _DefaultGennaker;
                }

                // bool.TryParse takes "true" or "false" in any casing. A C# bool value from the
                // JSON parser turns into "True" or "False" through ToString and parses as well.
                if (!dictRoot.TryGetValue("hasGennaker", out o) || o == null || !bool.TryParse(o.ToString(), out HasGennaker))
                {
                    HasGennaker = true;
                }

                if (!dictRoot.TryGetValue("sailSwitchTimeS", out o) || o == null || !float.TryParse(o.ToString(), out SailSwitchTimeS))
                {
                    SailSwitchTimeS = 2.5f;
                }

                // A present "flap" key whose value is not a dictionary goes through
                // SailFlapSetup.FromJsonDict(null), which fills the defaults. So both paths leave
                // Flap non-null.
                Flap = dictRoot.TryGetValue("flap", out o) ? new SailFlapSetup().FromJsonDict(o as Dictionary<string, object>) : _DefaulSailFlapSetup;
                return this;
            }
        }

        // ---------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // HasGennaker is lower-cased because bool.ToString gives "True" or "False", which are
            // not JSON literals. The nested sails and flap are written through their own ToString.
            build.AppendFormat("\"jib\" : {0}, \"gennaker\" : {1}, \"hasGennaker\" : {2}, \"sailSwitchTimeS\" : {3}, \"flap\" : {4}"
                , Jib, Gennaker, HasGennaker.ToString().ToLower(), SailSwitchTimeS, Flap);
            return build.Append(" }").ToString();
        }

        // ---------------------------------------------------------------

        /// <summary>
        /// A set of values for adjusting sail flapping.
        /// </summary>
        [Serializable]
        public class SailFlapSetup
        {
            /// <summary>
            /// TWA in degrees. The default is 20.
            /// </summary>
            public float TwaDegreesThresholdUpwindGennaker;

            public float TwaDegreesThresholdDownindGennaker;

            public float TwaDegreesThresholdUpwindJib;

            // -------------------------------------------------------------------

            public SailFlapSetup() { }

            // -------------------------------------------------------------------

            /// <summary>
            /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
            /// </summary>
            /// <param name="flap"></param>
            public SailFlapSetup(BoatConfig.SailsSetup.SailFlapSetup flap)
            {
                // No null check is made, so the BoatConfig flap must be non-null.
                TwaDegreesThresholdUpwindGennaker = flap.TwaDegreesThresholdUpwindGennaker;
                TwaDegreesThresholdDownindGennaker = flap.TwaDegreesThresholdDownindGennaker;
                TwaDegreesThresholdUpwindJib = flap.TwaDegreesThresholdUpwindJib;
            }

            // -------------------------------------------------------------------

            /// <summary>
            /// Copy constructor.
            /// </summary>
            /// <param name="flap"></param>
            public SailFlapSetup(SailFlapSetup flap)
            {
                TwaDegreesThresholdUpwindGennaker = flap.TwaDegreesThresholdUpwindGennaker;
                TwaDegreesThresholdDownindGennaker = flap.TwaDegreesThresholdDownindGennaker;
                TwaDegreesThresholdUpwindJib = flap.TwaDegreesThresholdUpwindJib;
            }

            // -------------------------------------------------------------------

            public SailFlapSetup FromDefault()
            {
                // Same values as SailsSetup's default flap property.
                TwaDegreesThresholdUpwindGennaker = 20.0f;
                TwaDegreesThresholdDownindGennaker = 160.0f;
                TwaDegreesThresholdUpwindJib = 18.0f;
                return this;
            }

            // -------------------------------------------------------------------

            public SailFlapSetup FromJsonDict(Dictionary<string, object> dictRoot)
            {
                // A null dictionary, whether from a null "flap" value or a non-dictionary one,
                // gives the default thresholds.
                if (dictRoot == null)
                {
                    return FromDefault();
                }
                else
                {
                    // Each threshold falls back on its own, so one bad value does not reset the
                    // other two.
                    if (!dictRoot.TryGetValue("twaDegreesThresholdUpwindGennaker", out object o) || o == null || !float.TryParse(o.ToString(), out TwaDegreesThresholdUpwindGennaker))
                    {
                        TwaDegreesThresholdUpwindGennaker = 20.0f;
                    }

                    if (!dictRoot.TryGetValue("twaDegreesThresholdDownindGennaker", out o) || o == null || !float.TryParse(o.ToString(), out TwaDegreesThresholdDownindGennaker))
                    {
                        TwaDegreesThresholdDownindGennaker = 160.0f;
                    }

                    if (!dictRoot.TryGetValue("twaDegreesThresholdUpwindJib", out o) || o == null || !float.TryParse(o.ToString(), out TwaDegreesThresholdUpwindJib))
                    {
                        TwaDegreesThresholdUpwindJib = 18.0f;
                    }

                    return this;
                }
            }

            // ---------------------------------------------------------------

            public override string ToString()
            {
                StringBuilder build = new StringBuilder("{ ");

                // Key spellings, including "Downind", match what FromJsonDict reads. Changing one
                // without the other breaks the round trip.
                build.AppendFormat("\"twaDegreesThresholdUpwindGennaker\" : {0}, \"twaDegreesThresholdDownindGennaker\" : {1}, \"twaDegreesThresholdUpwindJib\" : {2}"
                    , TwaDegreesThresholdUpwindGennaker, TwaDegreesThresholdDownindGennaker, TwaDegreesThresholdUpwindJib);
                return build.Append(" }").ToString();
            }
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Penalty section of the boat's configuration.<br/>
    /// This section describes the effect of a penalty on the boat's movement and rotation.
    /// </summary>
    [Serializable]
    public class PenaltySetup
    {
        /// <summary>
        /// The boat speed mulitplicator, which is forced to reach when a penalty is applied.
        /// </summary>
        public float SpeedRatio;

        /// <summary>
        /// Speed and rotation acceleration damping, applied to obtain the short transition to <see cref="SpeedRatio"/>.
        /// </summary>
        public float AccelerationDamping;

        /// <summary>
        /// Speed and rotation deceleration damping, applied to exit penalty.
        /// </summary>
        public float DecelerationDamping;

        /// <summary>
        /// Penalty duration, in seconds.
        /// </summary>
        public float DurationS;

        // -------------------------------------------------------------------

        public PenaltySetup(bool shouldSetDefaultValues = false)
        {
            // With false, every field is 0, so a penalty speed ratio of 0 would apply until
            // defaults or parsed values are loaded.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="penalty"></param>
        public PenaltySetup(BoatConfig.PenaltySetup penalty)
        {
            if (penalty != null)
            {
                // Plain field copy. PenaltySetup holds only floats, so the result shares nothing
                // with the source.
                SpeedRatio = penalty.SpeedRatio;
                AccelerationDamping = penalty.AccelerationDamping;
                DecelerationDamping = penalty.DecelerationDamping;
                DurationS = penalty.DurationS;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="penalty"></param>
        public PenaltySetup(PenaltySetup penalty)
        {
            if (penalty != null)
            {
                SpeedRatio = penalty.SpeedRatio;
                AccelerationDamping = penalty.AccelerationDamping;
                DecelerationDamping = penalty.DecelerationDamping;
                DurationS = penalty.DurationS;
            }
        }

        // -------------------------------------------------------------------

        public PenaltySetup FromDefault()
        {
            // Defaults: penalty speed ratio 0.5 and damping 10 both ways. FromJsonDict uses the
            // same fallbacks field by field.
            SpeedRatio = 0.5f;

            AccelerationDamping = 10.0f;
            DecelerationDamping = 10.0f;

            // Penalty length in seconds. The default is 13.
            DurationS = 13.0f;
            return this;
        }

        // -------------------------------------------------------------------

        public PenaltySetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives all four default penalty values.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Each field is parsed on its own. A failed parse stores 0 in the field before the
                // default overwrites it, so no partial value is kept.
                if (!dictRoot.TryGetValue("speedRatio", out object o) || o == null || !float.TryParse(o.ToString(), out SpeedRatio))
                {
                    SpeedRatio = 0.5f;
                }

                if (!dictRoot.TryGetValue("accelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out AccelerationDamping))
                {
                    AccelerationDamping = 10.0f;
                }

                if (!dictRoot.TryGetValue("decelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out DecelerationDamping))
                {
                    DecelerationDamping = 10.0f;
                }

                if (!dictRoot.TryGetValue("durationS", out o) || o == null || !float.TryParse(o.ToString(), out DurationS))
                {
                    DurationS = 13.0f;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Writes four bare numbers under the keys FromJsonDict reads.
            build.AppendFormat("\"speedRatio\" : {0}, \"accelerationDamping\" : {1}, \"decelerationDamping\" : {2}, \"durationS\" : {3}"
                , SpeedRatio, AccelerationDamping, DecelerationDamping, DurationS);
            return build.Append(" }").ToString();
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Trim section of the boat's configuration.<br/>
    /// This section describes the boat speed modification resulting from trimming the sails.
    /// </summary>
    [Serializable]
    public class TrimSetup
    {
        /// <summary>
        /// The boat speed multiplier when trimming.
        /// </summary>
        public float SpeedRatio;

        /// <summary>
        /// Speed acceleration damping, applied to obtain the short transition to <see cref="SpeedRatio"/>.
        /// </summary>
        public float AccelerationDamping;

        /// <summary>
        /// Speed deceleration damping, applied to exit trim.
        /// </summary>
        public float DecelerationDamping;

        /// <summary>
        /// The different speed values over TWA.<br/>
        /// Must have a size of <see cref="GSEngineConfig.Global.VppTwaByteSize"/> = <see cref="GSEngineConfig.Global.TWAPositiveValueByteSize"/>.<br/>
        /// </summary>
        [NonSerialized]
        public float[] RatioMutiplicatorOverTwa;

        // -------------------------------------------------------------------

        public TrimSetup(bool shouldSetDefaultValues = false)
        {
            // With false, SpeedRatio and both dampings are 0 and RatioMutiplicatorOverTwa is null.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="trim"></param>
        public TrimSetup(BoatConfig.TrimSetup trim)
        {
            if (trim != null)
            {
                // The ratio array is taken by reference from the BoatConfig trim section.
                SpeedRatio = trim.SpeedRatio;
                AccelerationDamping = trim.AccelerationDamping;
                DecelerationDamping = trim.DecelerationDamping;
                RatioMutiplicatorOverTwa = trim.RatioMutiplicatorOverTwa;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="trim"></param>
        public TrimSetup(TrimSetup trim)
        {
            if (trim != null)
            {
                SpeedRatio = trim.SpeedRatio;
                AccelerationDamping = trim.AccelerationDamping;
                DecelerationDamping = trim.DecelerationDamping;
                // Copy constructor. The ratio array is shared, so an element changed through the
                // copy is also seen by the source.
                RatioMutiplicatorOverTwa = trim.RatioMutiplicatorOverTwa;
            }
        }

        // -------------------------------------------------------------------

        private static float[] _DefaultRatioMutiplicatorOverTwa
        {
            // Raw deceleration data.
            get
            {
                // Built fresh on each read, so no two configurations share the default array. The
                // values start at 1.0 and settle at 0.7 towards the end.
                return new float[]
                {
                    1.0f, 0.9999f, 0.9996f, 0.9992f, 0.9986f, 0.9978f, 0.9968f, 0.9957f, 0.9945f, 0.9931f, 0.9915f, 0.9898f, 0.988f, 0.9861f, 0.984f, 0.9818f, 0.9794f, 0.977f, 0.9744f,
                    0.9718f, 0.969f, 0.9662f, 0.9632f, 0.9602f, 0.9571f, 0.9539f, 0.9506f, 0.9473f, 0.9439f, 0.9404f, 0.9369f, 0.9334f, 0.9297f, 0.9261f, 0.9224f, 0.9186f, 0.9149f,
                    0.9111f, 0.9073f, 0.9034f, 0.8996f, 0.8957f, 0.8919f, 0.888f, 0.8842f, 0.8803f, 0.8765f, 0.8727f, 0.8689f, 0.8651f, 0.8614f, 0.8577f, 0.854f, 0.8504f, 0.8468f,
                    0.8433f, 0.8399f, 0.8365f, 0.8332f, 0.8299f, 0.8267f, 0.8236f, 0.8206f, 0.8177f, 0.8148f, 0.8121f, 0.8095f, 0.8069f, 0.8045f, 0.8022f, 0.8f, 0.7979f, 0.7958f,
                    0.7937f, 0.7917f, 0.7897f, 0.7877f, 0.7858f, 0.7838f, 0.7819f, 0.7801f, 0.7782f, 0.7764f, 0.7746f, 0.7728f, 0.7711f, 0.7694f, 0.7677f, 0.766f, 0.7644f, 0.7628f,
                    0.7612f, 0.7596f, 0.7581f, 0.7566f, 0.7551f, 0.7536f, 0.7521f, 0.7507f, 0.7493f, 0.748f, 0.7466f, 0.7453f, 0.744f, 0.7427f, 0.7414f, 0.7402f, 0.739f, 0.7378f,
                    0.7366f, 0.7355f, 0.7343f, 0.7332f, 0.7321f, 0.7311f, 0.73f, 0.729f, 0.728f, 0.727f, 0.7261f, 0.7251f, 0.7242f, 0.7233f, 0.7224f, 0.7216f, 0.7207f, 0.7199f,
                    0.7191f, 0.7183f, 0.7175f, 0.7168f, 0.7161f, 0.7154f, 0.7147f, 0.714f, 0.7133f, 0.7127f, 0.7121f, 0.7115f, 0.7109f, 0.7103f, 0.7098f, 0.7093f, 0.7087f, 0.7082f,
                    0.7078f, 0.7073f, 0.7068f, 0.7064f, 0.706f, 0.7056f, 0.7052f, 0.7048f, 0.7045f, 0.7041f, 0.7038f, 0.7035f, 0.7032f, 0.7029f, 0.7026f, 0.7024f, 0.7021f, 0.7019f,
                    0.7017f, 0.7015f, 0.7013f, 0.7011f, 0.701f, 0.7008f, 0.7007f, 0.7006f, 0.7005f, 0.7004f, 0.7003f, 0.7002f, 0.7001f, 0.7001f, 0.7f, 0.7f, 0.7f, 0.7f
                };
            }
        }

        // -------------------------------------------------------------------

        public TrimSetup FromDefault()
        {
            // Default speed ratio 0.02 with damping 0.75 both ways. FromJsonDict uses the same
            // fallbacks.
            SpeedRatio = 0.02f;
            AccelerationDamping = 0.75f;
            DecelerationDamping = 0.75f;

            RatioMutiplicatorOverTwa = _DefaultRatioMutiplicatorOverTwa;
            return this;
        }

        // -------------------------------------------------------------------

        public TrimSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives the default ratios and a fresh default array.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Each scalar falls back to its own default, for example a missing "speedRatio"
                // gives 0.02.
                if (!dictRoot.TryGetValue("speedRatio", out object o) || o == null || !float.TryParse(o.ToString(), out SpeedRatio))
                {
                    SpeedRatio = 0.02f;
                }

                if (!dictRoot.TryGetValue("accelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out AccelerationDamping))
                {
                    AccelerationDamping = 0.75f;
                }

                if (!dictRoot.TryGetValue("decelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out DecelerationDamping))
                {
                    DecelerationDamping = 0.75f;
                }

                List<object> list = new List<object>();
                int count = 0;

                // Unlike the VPP polars, a missing, non-list or empty ratio array doesn't reject
                // the section. The default array is used instead.
                if (dictRoot.TryGetValue("ratioMutiplicatorOverTwa", out o) && (list = o as List<object>) != null && (count = list.Count) > 0) // That's three operations..
                {
                    RatioMutiplicatorOverTwa = new float[count];
                    float prevFval = 0f, fval;

                    for (int i = 0; i < count; i++)
                    {
                        // Gaps are forward-filled: a null or unparsable element repeats the last
                        // good value, and leading gaps get 0. For example, [null, 0.9, "x", 0.8]
                        // gives {0, 0.9, 0.9, 0.8}.
                        RatioMutiplicatorOverTwa[i] = (o = list[i]) == null || !float.TryParse(o.ToString(), out fval) ? prevFval : (prevFval = fval);
                    }
                }
                else
                {
                    // A fresh copy of the default ratios, since the property builds a new array on
                    // each read.
                    RatioMutiplicatorOverTwa = _DefaultRatioMutiplicatorOverTwa;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // The three scalars come first, then the array written element by element with ", "
            // between them.
            build.AppendFormat("\"speedRatio\" : {0}, \"accelerationDamping\" : {1}, \"decelerationDamping\" : {2}, \"ratioMutiplicatorOverTwa\" : [", SpeedRatio, AccelerationDamping, DecelerationDamping);
            int count = RatioMutiplicatorOverTwa == null ? 0 : RatioMutiplicatorOverTwa.Length;
            for (int j = 0; j < count; j++)
            {
                if (j < count - 1)
                {
                    build.AppendFormat("{0}, ", RatioMutiplicatorOverTwa[j]);
                }
                else
                {
                    build.Append(RatioMutiplicatorOverTwa[j]);
                }
            }

            return build.Append("] }").ToString();
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Rotation section of the boat's configuration.<br/>
    /// This section describes the impact of TWA (True Wind Angle) over the boat's rotation speed.
    /// </summary>
    [Serializable]
    public class RotationSetup
    {
        /// <summary>
        /// Base boat speed multiplier.<br/>
        /// Falls in [0, infinite] domain.<br/>
        /// High negative values (e.g. -999) invert controls.<br/>
        /// High positive values (e.g. 999) make it very fast! Not recommended.<br/>
        /// Modified by trim &amp; penalty.<br/>
        /// Non-applicable for autosim.<br/>
        /// <br/>
        /// Note that it would make no sense to specify any value smaller than <see cref="AdvanceSetup.BaseAccelerationDamping"/> or <see cref="AdvanceSetup.BaseDecelerationDamping"/>.<br/>
        /// </summary>
        public float BaseSpeed;

        /// <summary>
        /// The minimum acceleration that the boat must have after a tap, forced by the application.
        /// </summary>
        public float TapForcedSpeed;

        /// <summary>
        /// Acceleration damping.<br/>
        /// Multiply by -1 to invert directions.<br/>
        /// Multiply by 0 to set to 0.<br/>
        /// Must be at least > 0 to obtain a movement.<br/>
        /// For non autosim: Moves 1 by 1 step size (33 ms) toward <see cref="BaseSpeed"/> falls in [0, infinite] domain (high values obtain quick acceleration).<br/>
        /// For autosim: Moves 1 by 1 iteration toward <see cref="BaseSpeed"/>.<br/>
        /// An aggressive damping would obtain snappy inputs but it is not ideal since it causes micro movements, falls in [0, infinite] domain (high values obtain quick deceleration).
        /// </summary>
        public float BaseAccelerationDamping;

        /// <summary>
        /// Deceleration damping.<br/>
        /// Multiply by -1 to invert directions.<br/>
        /// Multiply by 0 to set to 0.<br/>
        /// Must be at least > 0 to obtain a movement.<br/>
        /// For non autosim: Moves 1 by 1 step size (33 ms) toward <see cref="BaseSpeed"/> falls in [0, infinite] domain (high values obtain quick acceleration).<br/>
        /// For autosim: Moves 1 by 1 iteration toward <see cref="BaseSpeed"/>.<br/>
        /// An aggressive damping would obtain snappy inputs but it is not ideal since it causes micro movements, falls in [0, infinite] domain (high values obtain quick deceleration).
        /// </summary>
        public float BaseDecelerationDamping;

        /// <summary>
        /// The minimum speed percent naturally needed by the boat in order to orient itself.
        /// </summary>
        public float MinSpeedPercent;

        /// <summary>
        /// The boat speed required to Advance without reverting, in knots.
        /// </summary>
        public float AdvanceSpeedRefKnots;

        /// <summary>
        /// (Inverted adavance speed multiplier) The acceleration damping ratio over TWA (True Wind Angle).<br/>
        /// Multiplies <see cref="BaseAccelerationDamping"/> for the specified TWA, it does not affect steering sensitivity.<br/>
        /// Must have a size of <see cref="GSEngineConfig.Global.VppTwaByteSize"/>.<br/>
        /// Configurable through the <see cref="BoatConfig"/>'s XML file.
        /// </summary>
        [NonSerialized]
        public float[] AccelerationDampingRatioOverTwa;

        /// <summary>
        /// (Inverted adavance speed multiplier) The deceleration damping ratio over TWA (True Wind Angle).<br/>
        /// Multiplies <see cref="BaseDecelerationDamping"/> for the specified TWA, it does not affect steering sensitivity.<br/>
        /// Must have a size of <see cref="GSEngineConfig.Global.VppTwaByteSize"/>.<br/>
        /// Configurable through the <see cref="BoatConfig"/>'s XML file.
        /// </summary>
        [NonSerialized]
        public float[] DecelerationDampingRatioOverTwa;

        /// <summary>
        /// Max iterations that the autopilot is allowed to simulate bearing45 in attempt to find the optimal rotation speed when snashing, described in steps of 33 ms.
        /// </summary>
        public int AutoSimulationMaxNumIterations; // 'maxNumIterations' value affection '45' snashing.

        /// <summary>
        /// At what point the boat stops when in autosim, when near TWA target angle.
        /// </summary>
        public float TwaTargetAngleDegreesStopThreshold;

        /// <summary>
        /// The heading that the boat forces to target when in panic mode through all dispatches.
        /// </summary>
        public float PanicModeHeadingDegrees;

        /// <summary>
        /// The maximum rotation speed during panic mode.
        /// </summary>
        public float PanicModeMaxRotationSpeed;

        /// <summary>
        /// At what speed (knots) the boat gets its full steering capacity.
        /// </summary>
        public float SpeedTresholdForManeuver;

        // -------------------------------------------------------------------

        public RotationSetup(bool shouldSetDefaultValues = false)
        {
            // With false, all fields are 0 and both damping ratio arrays are null.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="rotation"></param>
        public RotationSetup(BoatConfig.RotationSetup rotation)
        {
            if (rotation != null)
            {
                // Field-by-field copy from the BoatConfig rotation section. The two ratio arrays
                // are taken by reference.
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
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="rotation"></param>
        public RotationSetup(RotationSetup rotation)
        {
            if (rotation != null)
            {
                BaseSpeed = rotation.BaseSpeed;
                TapForcedSpeed = rotation.TapForcedSpeed;
                BaseAccelerationDamping = rotation.BaseAccelerationDamping;
                BaseDecelerationDamping = rotation.BaseDecelerationDamping;
                MinSpeedPercent = rotation.MinSpeedPercent;
                AdvanceSpeedRefKnots = rotation.AdvanceSpeedRefKnots;
                // Copy constructor. The ratio arrays are shared with the source, so changing an
                // element affects both instances.
                AccelerationDampingRatioOverTwa = rotation.AccelerationDampingRatioOverTwa;
                DecelerationDampingRatioOverTwa = rotation.DecelerationDampingRatioOverTwa;
                AutoSimulationMaxNumIterations = rotation.AutoSimulationMaxNumIterations;
                TwaTargetAngleDegreesStopThreshold = rotation.TwaTargetAngleDegreesStopThreshold;
                PanicModeMaxRotationSpeed = rotation.PanicModeMaxRotationSpeed;
                PanicModeHeadingDegrees = rotation.PanicModeHeadingDegrees;
                SpeedTresholdForManeuver = rotation.SpeedTresholdForManeuver;
            }
        }

        // -------------------------------------------------------------------

        public RotationSetup FromDefault()
        {
            // Default rotation values. The parsed path in FromJsonDict falls back to 110 for a
            // missing baseSpeed instead of the 90 set here, so the two paths can give different
            // base speeds.
            BaseSpeed = 90f;
            TapForcedSpeed = 20f;
            BaseAccelerationDamping = 3f;
            BaseDecelerationDamping = 3f;

            MinSpeedPercent = 0.2f;
            AdvanceSpeedRefKnots = 8f;

            // These defaults are static fields, not properties that build new arrays. Every
            // RotationSetup on defaults references the same two arrays, so changing one element
            // changes it for all of them.
            AccelerationDampingRatioOverTwa = _DefaultAccelerationDampingRatioOverTwa;
            DecelerationDampingRatioOverTwa = _DefaultDecelerationDampingRatioOverTwa;

            AutoSimulationMaxNumIterations = 40;
            TwaTargetAngleDegreesStopThreshold = 0.5f;

            // Panic-mode defaults: a maximum rotation speed of 20 and a target heading of 30
            // degrees.
            PanicModeMaxRotationSpeed  = 20f;
            PanicModeHeadingDegrees = 30f;
            SpeedTresholdForManeuver = 20f;
            return this;
        }

        // -------------------------------------------------------------------

        public RotationSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives FromDefault values, including the base speed of 90.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // A missing or unparsable baseSpeed gives 110.
                if (!dictRoot.TryGetValue("baseSpeed", out object o) || o == null || !float.TryParse(o.ToString(), out BaseSpeed))
                {
                    BaseSpeed = 110f;
                }
                if (!dictRoot.TryGetValue("tapForcedSpeed", out o) || o == null || !float.TryParse(o.ToString(), out TapForcedSpeed))
                {
                    TapForcedSpeed = 20f;
                }

                if (!dictRoot.TryGetValue("baseAccelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out BaseAccelerationDamping))
                {
                    BaseAccelerationDamping = 3f;
                }

                if (!dictRoot.TryGetValue("baseDecelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out BaseDecelerationDamping))
                {
                    BaseDecelerationDamping = 3f;
                }

                if (!dictRoot.TryGetValue("minSpeedPercent", out o) || o == null || !float.TryParse(o.ToString(), out MinSpeedPercent))
                {
                    MinSpeedPercent = 0.2f;
                }

                if (!dictRoot.TryGetValue("advanceSpeedRefKnots", out o) || o == null || !float.TryParse(o.ToString(), out AdvanceSpeedRefKnots))
                {
                    AdvanceSpeedRefKnots = 8f;
                }

                // Parsed as an integer. Text such as "40.5" fails and gives 40.
                if (!dictRoot.TryGetValue("autoSimulationMaxNumIterations", out o) || o == null || !int.TryParse(o.ToString(), out AutoSimulationMaxNumIterations))
                {
                    AutoSimulationMaxNumIterations = 40;
                }

                if (!dictRoot.TryGetValue("twaTargetAngleDegreesStopThreshold", out o) || o == null || !float.TryParse(o.ToString(), out TwaTargetAngleDegreesStopThreshold))
                {
                    TwaTargetAngleDegreesStopThreshold = 0.5f;
                }
                if (!dictRoot.TryGetValue("panicModeMaxRotationSpeed", out o) || o == null || !float.TryParse(o.ToString(), out PanicModeMaxRotationSpeed))
                {
                    PanicModeMaxRotationSpeed = 20f;
                }
                if (!dictRoot.TryGetValue("panicModeHeadingDegrees", out o) || o == null || !float.TryParse(o.ToString(), out PanicModeHeadingDegrees))
                {
                    PanicModeHeadingDegrees = 30f;
                }
                if (!dictRoot.TryGetValue("speedTresholdForManeuver", out o) || o == null || !float.TryParse(o.ToString(), out SpeedTresholdForManeuver))
                {
                    SpeedTresholdForManeuver = 20f;
                }

                List<object> list = new List<object>();
                int count = 0;

                // A missing, non-list or empty array keeps the shared static default instead of
                // rejecting the section.
                if (dictRoot.TryGetValue("accelerationDampingRatioOverTwa", out o) && (list = o as List<object>) != null && (count = list.Count) > 0) // That's three operations..
                {
                    AccelerationDampingRatioOverTwa = new float[count];
                    float prevFval = 0f, fval;

                    for (int i = 0; i < count; i++)
                    {
                        // Same forward fill as TrimSetup. With [0.1, null, 0.3], the result is
                        // {0.1, 0.1, 0.3}. The array length follows the JSON list as it is.
                        AccelerationDampingRatioOverTwa[i] = (o = list[i]) == null || !float.TryParse(o.ToString(), out fval) ? prevFval : (prevFval = fval);
                    }
                }
                else
                {
                    // Assigns the shared static array itself, so this instance and every other one
                    // on defaults reference the same data.
                    AccelerationDampingRatioOverTwa = _DefaultAccelerationDampingRatioOverTwa;
                }

                // Reset before the second array so the count from the first array isn't carried
                // over when the next condition stops before assigning it.
                count = 0;

                if (dictRoot.TryGetValue("decelerationDampingRatioOverTwa", out o) && (list = o as List<object>) != null && (count = list.Count) > 0) // That's three operations..
                {
                    DecelerationDampingRatioOverTwa = new float[count];
                    float prevFval = 0f, fval;

                    for (int i = 0; i < count; i++)
                    {
                        DecelerationDampingRatioOverTwa[i] = (o = list[i]) == null || !float.TryParse(o.ToString(), out fval) ? prevFval : (prevFval = fval);
                    }
                }
                else
                {
                    // Same shared static default as FromDefault uses.
                    DecelerationDampingRatioOverTwa = _DefaultDecelerationDampingRatioOverTwa;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Key order differs from the field order: the two arrays are written in the middle of
            // the object, between advanceSpeedRefKnots and the autosim values. Key order doesn't
            // matter for a dictionary reader.
            build.AppendFormat("\"baseSpeed\" : {0}, \"tapForcedSpeed\" : {1}, \"baseAccelerationDamping\" : {2}, \"baseDecelerationDamping\" : {3}, \"minSpeedPercent\" : {4}, \"advanceSpeedRefKnots\" : {5}, \"accelerationDampingRatioOverTwa\" : [", BaseSpeed,TapForcedSpeed, BaseAccelerationDamping, BaseDecelerationDamping, MinSpeedPercent, AdvanceSpeedRefKnots);
            int count = AccelerationDampingRatioOverTwa == null ? 0 : AccelerationDampingRatioOverTwa.Length;
            for (int j = 0; j < count; j++)
            {
                if (j < count - 1)
                {
                    build.AppendFormat("{0}, ", AccelerationDampingRatioOverTwa[j]);
                }
                else
                {
                    build.Append(AccelerationDampingRatioOverTwa[j]);
                }
            }

            // Closes the first array and opens the second in one append, so the two arrays always
            // appear in this order.
            build.Append("], \"decelerationDampingRatioOverTwa\" : [");
            count = DecelerationDampingRatioOverTwa == null ? 0 : DecelerationDampingRatioOverTwa.Length;
            for (int j = 0; j < count; j++)
            {
                if (j < count - 1)
                {
                    build.AppendFormat("{0}, ", DecelerationDampingRatioOverTwa[j]);
                }
                else
                {
                    build.Append(DecelerationDampingRatioOverTwa[j]);
                }
            }

            // Closes the deceleration array before the remaining five scalars. The outer closing
            // brace is appended on the next line.
            build.AppendFormat("], \"autoSimulationMaxNumIterations\" : {0}, \"twaTargetAngleDegreesStopThreshold\" : {1}, \"panicModeMaxRotationSpeed\" : {2}, \"panicModeHeadingDegrees\" : {3}, \"speedTresholdForManeuver\" : {4}", AutoSimulationMaxNumIterations, TwaTargetAngleDegreesStopThreshold, PanicModeMaxRotationSpeed, PanicModeHeadingDegrees, SpeedTresholdForManeuver);
            return build.Append(" }").ToString();
        }

        // -------------------------------------------------------------------

        private static float[] _DefaultAccelerationDampingRatioOverTwa = new float[]{0.05f, 0.0503f, 0.0514f, 0.0531f, 0.0554f, 0.0584f, 0.0621f, 0.0663f, 0.0711f, 0.0765f, 0.0824f, 0.0889f, 0.096f, 0.1035f, 0.1116f, 0.1201f, 0.1291f, 0.1385f, 0.1484f, 0.1587f, 0.1694f, 0.1805f, 0.192f, 0.2038f, 0.216f, 0.2285f, 0.2413f, 0.2545f, 0.2678f, 0.2815f, 0.2954f, 0.3096f, 0.3239f, 0.3385f, 0.3532f, 0.3682f, 0.3833f, 0.3985f, 0.4138f, 0.4293f, 0.4449f, 0.4605f, 0.4762f, 0.4919f, 0.5077f, 0.5235f, 0.5393f, 0.5551f, 0.5709f, 0.5866f, 0.6022f, 0.6178f, 0.6333f, 0.6486f, 0.6639f, 0.679f, 0.694f, 0.7087f, 0.7234f, 0.7378f, 0.7519f, 0.7659f, 0.7796f, 0.7931f, 0.8062f, 0.8191f, 0.8317f, 0.8439f, 0.8558f, 0.8673f, 0.8785f, 0.8893f, 0.8997f, 0.9096f, 0.9192f, 0.9283f, 0.9369f, 0.945f, 0.9526f, 0.9598f, 0.9664f, 0.9724f, 0.9779f, 0.9829f, 0.9872f, 0.9909f, 0.9941f, 0.9965f, 0.9984f, 0.9995f, 1.0f, 1.0f, 0.9999f, 0.9996f, 0.999f, 0.9984f, 0.9975f, 0.9965f, 0.9953f, 0.994f, 0.9925f, 0.9908f, 0.989f, 0.9871f, 0.9851f, 0.9829f, 0.9805f, 0.9781f, 0.9755f, 0.9728f, 0.97f, 0.9672f, 0.9641f, 0.961f, 0.9579f, 0.9546f, 0.9512f, 0.9477f, 0.9442f, 0.9406f, 0.9369f, 0.9332f, 0.9294f, 0.9256f, 0.9217f, 0.9177f, 0.9137f, 0.9097f, 0.9056f, 0.9015f, 0.8974f, 0.8932f, 0.8891f, 0.8849f, 0.8807f, 0.8765f, 0.8723f, 0.8681f, 0.8639f, 0.8597f, 0.8556f, 0.8514f, 0.8473f, 0.8432f, 0.8391f, 0.8351f, 0.8311f, 0.8272f, 0.8233f, 0.8195f, 0.8157f, 0.812f, 0.8083f, 0.8047f, 0.8012f, 0.7978f, 0.7945f, 0.7912f, 0.788f, 0.785f, 0.782f, 0.7791f, 0.7764f, 0.7737f, 0.7712f, 0.7688f, 0.7665f, 0.7644f, 0.7623f, 0.7604f, 0.7587f, 0.7571f, 0.7557f, 0.7544f, 0.7532f, 0.7523f, 0.7515f, 0.7508f, 0.7504f, 0.7501f, 0.75f};
        /// <summary>
        /// Like the acceleration default above, this is a static array built once and shared by
        /// every instance that uses it. Its values start at 1, dip to 0.75 midway and climb back to
        /// 1.
        /// </summary>
        private static float[] _DefaultDecelerationDampingRatioOverTwa = new float[]{1f, 0.9999f, 0.9996f, 0.9992f, 0.9985f, 0.9977f, 0.9968f, 0.9956f, 0.9943f, 0.9929f, 0.9913f, 0.9896f, 0.9877f, 0.9856f, 0.9835f, 0.9812f, 0.9788f, 0.9763f, 0.9736f, 0.9709f, 0.968f, 0.965f, 0.962f, 0.9588f, 0.9555f, 0.9522f, 0.9488f, 0.9453f, 0.9417f, 0.938f, 0.9343f, 0.9305f, 0.9267f, 0.9228f, 0.9189f, 0.9149f, 0.9109f, 0.9068f, 0.9027f, 0.8986f, 0.8944f, 0.8903f, 0.8861f, 0.8819f, 0.8777f, 0.8735f, 0.8693f, 0.8651f, 0.8609f, 0.8568f, 0.8526f, 0.8485f, 0.8444f, 0.8403f, 0.8363f, 0.8323f, 0.8283f, 0.8244f, 0.8206f, 0.8168f, 0.8131f, 0.8094f, 0.8058f, 0.8023f, 0.7988f, 0.7954f, 0.7921f, 0.789f, 0.7859f, 0.7828f, 0.78f, 0.7772f, 0.7745f, 0.7719f, 0.7695f, 0.7671f, 0.7649f, 0.7629f, 0.761f, 0.7592f, 0.7575f, 0.756f, 0.7547f, 0.7535f, 0.7525f, 0.7516f, 0.751f, 0.7504f, 0.7501f, 0.75f, 0.75f, 0.7502f, 0.7506f, 0.7512f, 0.7519f, 0.7528f, 0.7539f, 0.7551f, 0.7565f, 0.758f, 0.7596f, 0.7614f, 0.7633f, 0.7654f, 0.7676f, 0.7699f, 0.7723f, 0.7749f, 0.7775f, 0.7803f, 0.7831f, 0.7861f, 0.7892f, 0.7923f, 0.7956f, 0.7989f, 0.8023f, 0.8057f, 0.8093f, 0.8129f, 0.8166f, 0.8203f, 0.8241f, 0.8279f, 0.8318f, 0.8357f, 0.8397f, 0.8437f, 0.8477f, 0.8518f, 0.8559f, 0.86f, 0.8641f, 0.8682f, 0.8724f, 0.8765f, 0.8806f, 0.8847f, 0.8889f, 0.893f, 0.8971f, 0.9011f, 0.9052f, 0.9092f, 0.9131f, 0.9171f, 0.921f, 0.9248f, 0.9286f, 0.9324f, 0.9361f, 0.9397f, 0.9433f, 0.9467f, 0.9502f, 0.9535f, 0.9568f, 0.9599f, 0.963f, 0.966f, 0.9689f, 0.9717f, 0.9744f, 0.977f, 0.9794f, 0.9818f, 0.984f, 0.9861f, 0.988f, 0.9899f, 0.9916f, 0.9931f, 0.9945f, 0.9958f, 0.9969f, 0.9978f, 0.9986f, 0.9992f, 0.9996f, 0.9999f, 1f};
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Advance section of the boat's configuration.<br/>
    /// This section describes the impact of TWA (True Wind Angle) over the boat's speed.
    /// </summary>
    [Serializable]
    public class AdvanceSetup
    {
        /// <summary>
        /// Acceleration damping.<br/>
        /// Multiply by -1 to invert directions.<br/>
        /// Multiply by 0 to set to 0.<br/>
        /// Must be > 0.<br/>
        /// Moves 1 by 1 iteration toward <see cref="AdvanceSetup"/>.<br/>
        /// An aggressive damping would obtain snappy inputs but it is not ideal since it causes micro movements, falls in [0, infinite] domain (high values obtain quick deceleration).
        /// </summary>
        public float BaseAccelerationDamping;

        /// <summary>
        /// Deceleration damping.<br/>
        /// Multiply by -1 to invert directions.<br/>
        /// Multiply by 0 to set to 0.<br/>
        /// Must be > 0.<br/>
        /// Moves 1 by 1 iteration toward <see cref="AdvanceSetup"/>.<br/>
        /// An aggressive damping would obtain snappy inputs but it is not ideal since it causes micro movements, falls in [0, infinite] domain (high values obtain quick deceleration).
        /// </summary>
        public float BaseDecelerationDamping;

        /// <summary>
        /// Acceleration damping ratio over TWA (True Wind Angle).<br/>
        /// Multiplies <see cref="BaseAccelerationDamping"/> for the specified TWA, it does not affect heading.<br/>
        /// Configurable through the <see cref="BoatConfig"/>'s XML file.
        /// </summary>
        [NonSerialized]
        public float[] AccelerationDampingRatioOverTwa;

        /// <summary>
        /// Deceleration damping ratio over TWA (True Wind Angle).<br/>
        /// Multiplies <see cref="BaseDecelerationDamping"/> for the specified TWA, it does not affect heading.<br/>
        /// Configurable through the <see cref="BoatConfig"/>'s XML file.
        /// </summary>
        [NonSerialized]
        public float[] DecelerationDampingRatioOverTwa;

        /// <summary>
        /// Base boat speed multiplier.<br/>
        /// Falls in [0, infinite] domain.<br/>
        /// Used when advancing at various TWA.<br/>
        /// Only used at TWA 45.0f when sailing into a snash.<br/>
        /// Modified by trim &amp; penalty.<br/>
        /// Non applicable for autosim (simulates as 1.0).
        /// </summary>
        public float SpeedFactor;

        // -------------------------------------------------------------------

        public AdvanceSetup(bool shouldSetDefaultValues = false)
        {
            // With false, both base dampings and SpeedFactor are 0 and both ratio arrays are null.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="advance"></param>
        public AdvanceSetup(BoatConfig.AdvanceSetup advance)
        {
            if (advance != null)
            {
                // Field-by-field copy from the BoatConfig advance section. The ratio arrays are
                // taken by reference.
                BaseAccelerationDamping = advance.BaseAccelerationDamping;
                BaseDecelerationDamping = advance.BaseDecelerationDamping;
                AccelerationDampingRatioOverTwa = advance.AccelerationDampingRatioOverTwa;
                DecelerationDampingRatioOverTwa = advance.DecelerationDampingRatioOverTwa;
                SpeedFactor = advance.SpeedFactor;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="advance"></param>
        public AdvanceSetup(AdvanceSetup advance)
        {
            if (advance != null)
            {
                BaseAccelerationDamping = advance.BaseAccelerationDamping;
                BaseDecelerationDamping = advance.BaseDecelerationDamping;
                // Copy constructor. The ratio arrays are shared with the source, as in the other
                // copy constructors.
                AccelerationDampingRatioOverTwa = advance.AccelerationDampingRatioOverTwa;
                DecelerationDampingRatioOverTwa = advance.DecelerationDampingRatioOverTwa;
                SpeedFactor = advance.SpeedFactor;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// An array of <see cref="GSEngineConfig.Global.VppTwaByteSize"/> rows, containing <see cref="float"/> deceleration damping values corresponding to the sailing TWA.
        /// </summary>
        private static float[] _DefaultDecelerationDampingRatioOverTwa
        {
            get
            {
                // Built fresh on each read, unlike RotationSetup's static defaults, so each
                // instance owns its default array. The values fall from 1.0 to 0.75 midway and
                // rise back to 1.0.
                return new float[]
                {
                    1.0f, 0.9999f, 0.9996f, 0.9992f, 0.9986f, 0.9978f, 0.9968f, 0.9957f, 0.9944f, 0.993f, 0.9914f, 0.9897f, 0.9879f, 0.9859f, 0.9837f, 0.9815f, 0.9791f, 0.9766f, 0.974f,
                    0.9713f, 0.9685f, 0.9655f, 0.9625f, 0.9594f, 0.9561f, 0.9528f, 0.9495f, 0.946f, 0.9425f, 0.9389f, 0.9352f, 0.9315f, 0.9277f, 0.9238f, 0.9199f, 0.916f, 0.912f, 0.908f,
                    0.9039f, 0.8999f, 0.8957f, 0.8916f, 0.8875f, 0.8833f, 0.8792f, 0.875f, 0.8708f, 0.8667f, 0.8625f, 0.8584f, 0.8543f, 0.8501f, 0.8461f, 0.842f, 0.838f, 0.834f, 0.8301f,
                    0.8262f, 0.8223f, 0.8185f, 0.8148f, 0.8111f, 0.8075f, 0.804f, 0.8005f, 0.7972f, 0.7939f, 0.7906f, 0.7875f, 0.7845f, 0.7816f, 0.7787f, 0.776f, 0.7734f, 0.7709f, 0.7685f,
                    0.7663f, 0.7641f, 0.7621f, 0.7603f, 0.7586f, 0.757f, 0.7556f, 0.7543f, 0.7532f, 0.7522f, 0.7514f, 0.7508f, 0.7504f, 0.7501f, 0.75f, 0.7501f, 0.7504f, 0.7508f, 0.7514f,
                    0.7522f, 0.7532f, 0.7543f, 0.7556f, 0.757f, 0.7586f, 0.7603f, 0.7621f, 0.7641f, 0.7663f, 0.7685f, 0.7709f, 0.7734f, 0.776f, 0.7787f, 0.7816f, 0.7845f, 0.7875f, 0.7906f,
                    0.7939f, 0.7972f, 0.8005f, 0.804f, 0.8075f, 0.8111f, 0.8148f, 0.8185f, 0.8223f, 0.8262f, 0.8301f, 0.834f, 0.838f, 0.842f, 0.8461f, 0.8501f, 0.8543f, 0.8584f, 0.8625f,
                    0.8667f, 0.8708f, 0.875f, 0.8792f, 0.8833f, 0.8875f, 0.8916f, 0.8957f, 0.8999f, 0.9039f, 0.908f, 0.912f, 0.916f, 0.9199f, 0.9238f, 0.9277f, 0.9315f, 0.9352f, 0.9389f,
                    0.9425f, 0.946f, 0.9495f, 0.9528f, 0.9561f, 0.9594f, 0.9625f, 0.9655f, 0.9685f, 0.9713f, 0.974f, 0.9766f, 0.9791f, 0.9815f, 0.9837f, 0.9859f, 0.9879f, 0.9897f, 0.9914f,
                    0.993f, 0.9944f, 0.9957f, 0.9968f, 0.9978f, 0.9986f, 0.9992f, 0.9996f, 0.9999f, 1.0f
                };
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// An array of <see cref="GSEngineConfig.Global.VppTwaByteSize"/> rows, containing <see cref="float"/> acceleration damping values corresponding to the sailing TWA.
        /// </summary>
        private static float[] _DefaultAccelerationDampingRatioOverTwa
        {
            get
            {
                // The opposite curve to the deceleration default: 0.75 at both ends and 1.0
                // midway. It is also built fresh on each read.
                return new float[]
                {
                    0.75f, 0.7501f, 0.7504f, 0.7508f, 0.7514f, 0.7522f, 0.7532f, 0.7543f, 0.7556f, 0.757f, 0.7586f, 0.7603f, 0.7621f, 0.7641f, 0.7663f, 0.7685f, 0.7709f, 0.7734f, 0.776f,
                    0.7787f, 0.7816f, 0.7845f, 0.7875f, 0.7906f, 0.7939f, 0.7972f, 0.8005f, 0.804f, 0.8075f, 0.8111f, 0.8148f, 0.8185f, 0.8223f, 0.8262f, 0.8301f, 0.834f, 0.838f, 0.842f,
                    0.8461f, 0.8501f, 0.8543f, 0.8584f, 0.8625f, 0.8667f, 0.8708f, 0.875f, 0.8792f, 0.8833f, 0.8875f, 0.8916f, 0.8957f, 0.8999f, 0.9039f, 0.908f, 0.912f, 0.916f, 0.9199f,
                    0.9238f, 0.9277f, 0.9315f, 0.9352f, 0.9389f, 0.9425f, 0.946f, 0.9495f, 0.9528f, 0.9561f, 0.9594f, 0.9625f, 0.9655f, 0.9685f, 0.9713f, 0.974f, 0.9766f, 0.9791f, 0.9815f,
                    0.9837f, 0.9859f, 0.9879f, 0.9897f, 0.9914f, 0.993f, 0.9944f, 0.9957f, 0.9968f, 0.9978f, 0.9986f, 0.9992f, 0.9996f, 0.9999f, 1f, 0.9999f, 0.9996f, 0.9992f, 0.9986f,
                    0.9978f, 0.9968f, 0.9957f, 0.9944f, 0.993f, 0.9914f, 0.9897f, 0.9879f, 0.9859f, 0.9837f, 0.9815f, 0.9791f, 0.9766f, 0.974f, 0.9713f, 0.9685f, 0.9655f, 0.9625f, 0.9594f,
                    0.9561f, 0.9528f, 0.9495f, 0.946f, 0.9425f, 0.9389f, 0.9352f, 0.9315f, 0.9277f, 0.9238f, 0.9199f, 0.916f, 0.912f, 0.908f, 0.9039f, 0.8999f, 0.8957f, 0.8916f, 0.8875f,
                    0.8833f, 0.8792f, 0.875f, 0.8708f, 0.8667f, 0.8625f, 0.8584f, 0.8543f, 0.8501f, 0.8461f, 0.842f, 0.838f, 0.834f, 0.8301f, 0.8262f, 0.8223f, 0.8185f, 0.8148f, 0.8111f,
                    0.8075f, 0.804f, 0.8005f, 0.7972f, 0.7939f, 0.7906f, 0.7875f, 0.7845f, 0.7816f, 0.7787f, 0.776f, 0.7734f, 0.7709f, 0.7685f, 0.7663f, 0.7641f, 0.7621f, 0.7603f, 0.7586f,
                    0.757f, 0.7556f, 0.7543f, 0.7532f, 0.7522f, 0.7514f, 0.7508f, 0.7504f, 0.7501f, 0.75f
                };
            }
        }

        // -------------------------------------------------------------------

        public AdvanceSetup FromDefault()
        {
            // The base accelerating and decelerating dampings differ by default: 0.75 and 0.5.
            // SpeedFactor 1.0 leaves the speed unscaled.
            BaseAccelerationDamping = 0.75f;
            BaseDecelerationDamping = 0.5f;

            AccelerationDampingRatioOverTwa = _DefaultAccelerationDampingRatioOverTwa;
            DecelerationDampingRatioOverTwa = _DefaultDecelerationDampingRatioOverTwa;

            SpeedFactor = 1.0f;
            return this;
        }

        // -------------------------------------------------------------------

        public AdvanceSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives the default dampings, SpeedFactor 1 and two fresh default
            // arrays.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Each scalar falls back on its own. A failed parse first stores 0 in the field,
                // then the default replaces it.
                if (!dictRoot.TryGetValue("baseAccelerationDamping", out object o) || o == null || !float.TryParse(o.ToString(), out BaseAccelerationDamping))
                {
                    BaseAccelerationDamping = 0.75f;
                }

                if (!dictRoot.TryGetValue("baseDecelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out BaseDecelerationDamping))
                {
                    BaseDecelerationDamping = 0.5f;
                }

                if (!dictRoot.TryGetValue("speedFactor", out o) || o == null || !float.TryParse(o.ToString(), out SpeedFactor))
                {
                    SpeedFactor = 1.0f;
                }

                List<object> list = new List<object>();
                int count = 0;

                // An array is optional. If it is missing, not a list or empty, a fresh default
                // array is used.
                if (dictRoot.TryGetValue("accelerationDampingRatioOverTwa", out o) && (list = o as List<object>) != null && (count = list.Count) > 0) // That's three operations..
                {
                    AccelerationDampingRatioOverTwa = new float[count];
                    float prevFval = 0f, fval;

                    for (int i = 0; i < count; i++)
                    {
                        // Forward fill: a null or unparsable element repeats the previous good
                        // value, and 0 before the first one. For example, ["a", 0.8, null] gives
                        // {0, 0.8, 0.8}.
                        AccelerationDampingRatioOverTwa[i] = (o = list[i]) == null || !float.TryParse(o.ToString(), out fval) ? prevFval : (prevFval = fval);
                    }
                }
                else
                {
                    AccelerationDampingRatioOverTwa = _DefaultAccelerationDampingRatioOverTwa;
                }

                count = 0;

                // Parsed the same way as the acceleration array, with its own forward-fill state
                // that starts again at 0.
                if (dictRoot.TryGetValue("decelerationDampingRatioOverTwa", out o) && (list = o as List<object>) != null && (count = list.Count) > 0) // That's three operations..
                {
                    DecelerationDampingRatioOverTwa = new float[count];
                    float prevFval = 0f, fval;

                    for (int i = 0; i < count; i++)
                    {
                        DecelerationDampingRatioOverTwa[i] = (o = list[i]) == null || !float.TryParse(o.ToString(), out fval) ? prevFval : (prevFval = fval);
                    }
                }
                else
                {
                    DecelerationDampingRatioOverTwa = _DefaultDecelerationDampingRatioOverTwa;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Dampings first, then the two arrays, then speedFactor. The keys match those
            // FromJsonDict reads.
            build.AppendFormat("\"baseAccelerationDamping\" : {0}, \"baseDecelerationDamping\" : {1}, \"accelerationDampingRatioOverTwa\" : [", BaseAccelerationDamping, BaseDecelerationDamping);
            int count = AccelerationDampingRatioOverTwa == null ? 0 : AccelerationDampingRatioOverTwa.Length;
            for (int j = 0; j < count; j++)
            {
                if (j < count - 1)
                {
                    build.AppendFormat("{0}, ", AccelerationDampingRatioOverTwa[j]);
                }
                else
                {
                    build.Append(AccelerationDampingRatioOverTwa[j]);
                }
            }

            build.Append("], \"decelerationDampingRatioOverTwa\" : [");
            count = DecelerationDampingRatioOverTwa == null ? 0 : DecelerationDampingRatioOverTwa.Length;
            for (int j = 0; j < count; j++)
            {
                if (j < count - 1)
                {
                    build.AppendFormat("{0}, ", DecelerationDampingRatioOverTwa[j]);
                }
                else
                {
                    build.Append(DecelerationDampingRatioOverTwa[j]);
                }
            }

            // Closes the deceleration array and adds the last scalar. The object's closing brace
            // is appended on the next line.
            build.AppendFormat("], \"speedFactor\" : {0}", SpeedFactor);
            return build.Append(" }").ToString();
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Drift section of the boat's configuration.<br/>
    /// This section describes the boat's drifting when not sailing.<br/>
    /// </summary>
    public class DriftSetup
    {
        /// <summary>
        /// Acceleration damping of drifting to 0 until reaching <see cref="SpeedKnotsThreshold"/>(corresponding to the minimum natural speed when sailing) speed in knots.<br/>
        /// Multiply by -1 to invert directions.<br/>
        /// Multiply by 0 to set to 0.<br/>
        /// Must be at least 0 to obtain a movement.<br/>
        /// Moves 1 by 1 iteration toward <see cref="SpeedKnotsThreshold"/> falls in [0, infinite] domain (high values obtain quick deceleration).<br/>
        /// </summary>
        public float AccelerationDamping;

        /// <summary>
        /// Deceleration damping of drifting to <see cref="SpeedKnotsThreshold"/>(corresponding to the minimum natural speed when sailing) until 0 (stop) speed in knots.<br/>
        /// Multiply by -1 to invert directions.<br/>
        /// Multiply by 0 to set to 0.<br/>
        /// Must be at least 0 to obtain a movement.<br/>
        /// Moves 1 by 1 iteration toward <see cref="SpeedKnotsThreshold"/> falls in [0, infinite] domain (high values obtain quick deceleration).<br/>
        /// </summary>
        public float DecelerationDamping;

        /// <summary>
        /// Boat speed in knots when not sailing and falling from <see cref="MaxSpeedKnots"/> to 0.
        /// </summary>
        public float SpeedKnotsThreshold;

        /// <summary>
        /// Boat speed in knots when not sailing and oscillating (and falling). Should be the minimum speed when sailing.
        /// </summary>
        public float MaxSpeedKnots;

        /// <summary>
        /// Wind speed that the <see cref="MaxSpeedKnots"/> are relative to, in knots.<br/>
        /// Allows us to decrease the drift speed respectively to wind speed during this phases.
        /// </summary>
        public float WindSpeedReferenceKnots;

        // -------------------------------------------------------------------

        public DriftSetup(bool shouldSetDefaultValues = false)
        {
            // With false, all five drift values are 0.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="drift"></param>
        public DriftSetup(BoatConfig.DriftSetup drift)
        {
            if (drift != null)
            {
                // Plain float copy, so the result shares nothing with the source.
                AccelerationDamping = drift.AccelerationDamping;
                DecelerationDamping = drift.DecelerationDamping;
                SpeedKnotsThreshold = drift.SpeedKnotsThreshold;
                MaxSpeedKnots = drift.MaxSpeedKnots;
                WindSpeedReferenceKnots = drift.WindSpeedReferenceKnots;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="drift"></param>
        public DriftSetup(DriftSetup drift)
        {
            if (drift != null)
            {
                AccelerationDamping = drift.AccelerationDamping;
                DecelerationDamping = drift.DecelerationDamping;
                SpeedKnotsThreshold = drift.SpeedKnotsThreshold;
                MaxSpeedKnots = drift.MaxSpeedKnots;
                WindSpeedReferenceKnots = drift.WindSpeedReferenceKnots;
            }
        }

        // -------------------------------------------------------------------

        public DriftSetup FromDefault()
        {
            // Default drift values, with the speeds in knots referenced to a 20-knot wind.
            // FromJsonDict uses the same fallbacks.
            AccelerationDamping = 1f;
            DecelerationDamping = 1f;
            SpeedKnotsThreshold = 1.2f;
            MaxSpeedKnots = 0.8f;
            WindSpeedReferenceKnots = 20f;
            return this;
        }

        // -------------------------------------------------------------------

        public DriftSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives all five defaults.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Keys are parsed on their own, so a bad "maxSpeedKnots" falls back to 0.8 without
                // affecting the other drift values.
                if (!dictRoot.TryGetValue("accelerationDamping", out object o) || o == null || !float.TryParse(o.ToString(), out AccelerationDamping))
                {
                    AccelerationDamping = 1f;
                }

                if (!dictRoot.TryGetValue("decelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out DecelerationDamping))
                {
                    DecelerationDamping = 1f;
                }

                if (!dictRoot.TryGetValue("speedKnotsThreshold", out o) || o == null || !float.TryParse(o.ToString(), out SpeedKnotsThreshold))
                {
                    SpeedKnotsThreshold = 1.2f;
                }

                if (!dictRoot.TryGetValue("maxSpeedKnots", out o) || o == null || !float.TryParse(o.ToString(), out MaxSpeedKnots))
                {
                    MaxSpeedKnots = 0.8f;
                }

                if (!dictRoot.TryGetValue("windSpeedReferenceKnots", out o) || o == null || !float.TryParse(o.ToString(), out WindSpeedReferenceKnots))
                {
                    WindSpeedReferenceKnots = 20f;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Five bare numbers under the keys FromJsonDict reads.
            build.AppendFormat("\"accelerationDamping\" : {0}, \"decelerationDamping\" : {1}, \"speedKnotsThreshold\" : {2}, \"maxSpeedKnots\" : {3}, \"windSpeedReferenceKnots\" : {4}", AccelerationDamping, DecelerationDamping, SpeedKnotsThreshold, MaxSpeedKnots, WindSpeedReferenceKnots);
            return build.Append(" }").ToString();
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Fly section of the boat's configuration.<br/>
    /// This section describes the boat's flying.
    /// </summary>
    [Serializable]
    public class FlySetup
    {
        /// <summary>
        /// The boat speed at which the boat starts to fly, in nots.
        /// </summary>
        public float SpeedKnotsThreshold;

        /// <summary>
        /// The boat height while flying in meters.<br/>
        /// It slowly reaches this height when flying begins, and it falls almost instantly when no longer flying.
        /// </summary>
        public float HeightMeters;

        /// <summary>
        /// Acceleration damping for height change, higher means moving slower.
        /// </summary>
        public float AccelerationDamping;

        // -------------------------------------------------------------------

        public FlySetup(bool shouldSetDefaultValues = false)
        {
            // With false, the threshold, height and damping are all 0.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="fly"></param>
        public FlySetup(BoatConfig.FlySetup fly)
        {
            if (fly != null)
            {
                // Plain float copy from the BoatConfig fly section.
                SpeedKnotsThreshold = fly.SpeedKnotsThreshold;
                HeightMeters = fly.HeightMeters;
                AccelerationDamping = fly.AccelerationDamping;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="fly"></param>
        public FlySetup(FlySetup fly)
        {
            if (fly != null)
            {
                SpeedKnotsThreshold = fly.SpeedKnotsThreshold;
                HeightMeters = fly.HeightMeters;
                AccelerationDamping = fly.AccelerationDamping;
            }
        }

        // -------------------------------------------------------------------

        public FlySetup FromDefault()
        {
            // Default fly threshold of 0 knots, with a height of 0.8 m and damping 2.
            SpeedKnotsThreshold = 0.0f;
            HeightMeters = 0.8f;
            AccelerationDamping = 2f;
            return this;
        }

        // -------------------------------------------------------------------

        public FlySetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives the three defaults.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Same fallback pattern as the other sections. Each missing, null or unparsable
                // key takes its default.
                if (!dictRoot.TryGetValue("speedKnotsThreshold", out object o) || o == null || !float.TryParse(o.ToString(), out SpeedKnotsThreshold))
                {
                    SpeedKnotsThreshold = 0.0f;
                }

                if (!dictRoot.TryGetValue("heightMeters", out o) || o == null || !float.TryParse(o.ToString(), out HeightMeters))
                {
                    HeightMeters = 0.8f;
                }

                if (!dictRoot.TryGetValue("accelerationDamping", out o) || o == null || !float.TryParse(o.ToString(), out AccelerationDamping))
                {
                    AccelerationDamping = 2f;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Three bare numbers under the keys FromJsonDict reads.
            build.AppendFormat("\"speedKnotsThreshold\" : {0}, \"heightMeters\" : {1}, \"accelerationDamping\" : {2}", SpeedKnotsThreshold, HeightMeters, AccelerationDamping);
            return build.Append(" }").ToString();
        }
    }

    // -----------------------------------------------------------------------------------------------------

    /// <summary>
    /// Upgrade section of the boat's configuration.<br/>
    /// This section describes the boat's speed and rotation upgrades modification when unlocked.
    /// </summary>
    [Serializable]
    public class UpgradeSetup
    {
        /// <summary>
        /// The amount to increase the upwind speed ratio (advance setup), for each upgrade unlocked.
        /// </summary>
        public float BoatAdvSpeedUpwindModStep;

        /// <summary>
        /// The amount to increase the downwind speed ratio (advance setup), for each upgrade unlocked.
        /// </summary>
        public float BoatAdvSpeedDownwindModStep;

        /// <summary>
        /// The amount to increase the rotation speed ratio, for each upgrade unlocked.
        /// </summary>
        public float BoatRotSpeedModStep;

        /// <summary>
        /// The amoount to decrease the sail switch time, for each upgrade unlocked.
        /// </summary>
        public float BoatSailSwitchTimeModStep;

        // -------------------------------------------------------------------

        public UpgradeSetup(bool shouldSetDefaultValues = false)
        {
            // With false, all four upgrade steps are 0.
            if (shouldSetDefaultValues)
            {
                FromDefault();
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Constructor using values from a deserialized instance of BoatConfig, retrieved from the XML file.
        /// </summary>
        /// <param name="upgrade"></param>
        public UpgradeSetup(BoatConfig.UpgradeSetup upgrade)
        {
            if (upgrade != null)
            {
                // Plain float copy from the BoatConfig upgrade section.
                BoatAdvSpeedUpwindModStep = upgrade.BoatAdvSpeedUpwindModStep;
                BoatAdvSpeedDownwindModStep = upgrade.BoatAdvSpeedDownwindModStep;
                BoatRotSpeedModStep = upgrade.BoatRotSpeedModStep;
                BoatSailSwitchTimeModStep = upgrade.BoatSailSwitchTimeModStep;
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="upgrade"></param>
        public UpgradeSetup(UpgradeSetup upgrade)
        {
            if (upgrade != null)
            {
                BoatAdvSpeedUpwindModStep = upgrade.BoatAdvSpeedUpwindModStep;
                BoatAdvSpeedDownwindModStep = upgrade.BoatAdvSpeedDownwindModStep;
                BoatRotSpeedModStep = upgrade.BoatRotSpeedModStep;
                BoatSailSwitchTimeModStep = upgrade.BoatSailSwitchTimeModStep;
            }
        }

        // -------------------------------------------------------------------

        public UpgradeSetup FromDefault()
        {
            // Default per-upgrade steps. FromJsonDict's fallback for boatRotSpeedModStep is 0.05
            // rather than the 0.025 set here, so a missing key gives a different step than
            // FromDefault.
            BoatAdvSpeedUpwindModStep = 0.0025f;
            BoatAdvSpeedDownwindModStep = 0.0025f;
            BoatRotSpeedModStep = 0.025f;
            BoatSailSwitchTimeModStep = 0.1f;
            return this;
        }

        // -------------------------------------------------------------------

        public UpgradeSetup FromJsonDict(Dictionary<string, object> dictRoot)
        {
            // A null dictionary gives FromDefault values, including the 0.025 rotation step.
            if (dictRoot == null)
            {
                return FromDefault();
            }
            else
            {
                // Each step falls back on its own. A failed parse stores 0 first, then the default
                // replaces it.
                if (!dictRoot.TryGetValue("boatAdvSpeedUpwindModStep", out object o) || o == null || !float.TryParse(o.ToString(), out BoatAdvSpeedUpwindModStep))
                {
                    BoatAdvSpeedUpwindModStep = 0.0025f;
                }

                if (!dictRoot.TryGetValue("boatAdvSpeedDownwindModStep", out o) || o == null || !float.TryParse(o.ToString(), out BoatAdvSpeedDownwindModStep))
                {
                    BoatAdvSpeedDownwindModStep = 0.0025f;
                }

                if (!dictRoot.TryGetValue("boatRotSpeedModStep", out o) || o == null || !float.TryParse(o.ToString(), out BoatRotSpeedModStep))
                {
                    BoatRotSpeedModStep = 0.05f;
                }

                if (!dictRoot.TryGetValue("boatSailSwitchTimeModStep", out o) || o == null || !float.TryParse(o.ToString(), out BoatSailSwitchTimeModStep))
                {
                    BoatSailSwitchTimeModStep = 0.1f;
                }

                return this;
            }
        }

        // -------------------------------------------------------------------

        public override string ToString()
        {
            StringBuilder build = new StringBuilder("{ ");

            // Four bare numbers under the keys FromJsonDict reads. This is the last section ToJson
            // writes, so its object closes the configuration just before the outer brace.
            build.AppendFormat("\"boatAdvSpeedUpwindModStep\" : {0}, \"boatAdvSpeedDownwindModStep\" : {1}, \"boatRotSpeedModStep\" : {2}, \"boatSailSwitchTimeModStep\" : {3}", BoatAdvSpeedUpwindModStep, BoatAdvSpeedDownwindModStep, BoatRotSpeedModStep, BoatSailSwitchTimeModStep);
            return build.Append(" }").ToString();
        }
    }
}
