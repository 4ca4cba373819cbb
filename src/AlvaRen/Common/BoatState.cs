/*
 * Holds one boat's simulation state as small serializable structs: input, sails, trim, wind,
 * penalty, target angle, rotation, advance and drift. It also holds the boat's upgrade record and
 * a millisecond timestamp. Field initializers give a neutral starting state, and CopyTo copies
 * every group and the upgrade record into another instance. Wind is kept twice: Wind may be
 * overwritten by ApplyWindShadow, while WindWithoutWindShadow keeps the wind from before the
 * shadow. RecalculateTwa derives both true wind angles from the heading, and GetAwaDegrees
 * combines TWA, TWS and boat speed into an apparent wind angle.
 */
using System;
using System.Text;
using UnityEngine;

namespace AlvaRen.Common
{
    [Serializable]
    public class BoatState : ITimeStampAware<BoatState>
    {
        public long LastUpdate;

        [Serializable]
        public struct ActionData
        {
            public bool TapCheck;
            public XAxis XAxis;
            public float AngleTarget;
            public bool IsAngleTargetHeading;
            public bool Trim;
            public bool SailSwitchToGennaker;
            public bool PanicMode;

            /// <summary>
            /// A field-by-field copy of the action fields.
            /// </summary>
            public ActionData Copy()
            {
                return new ActionData
                {
                    TapCheck = TapCheck,
                    XAxis = XAxis,
                    AngleTarget = AngleTarget,
                    IsAngleTargetHeading = IsAngleTargetHeading,
                    Trim = Trim,
                    SailSwitchToGennaker = SailSwitchToGennaker,
                    PanicMode = PanicMode,
                };
            }

            /// <summary>
            /// Takes the action fields from a BoatAction. BoatAction's XAxisPrevious, which
            /// InputsManager also uses, is not carried over.
            /// </summary>
            public void CopyFrom(BoatAction boatAction)
            {
                TapCheck = boatAction.TapCheck;
                XAxis = boatAction.XAxis;
                AngleTarget = boatAction.AngleTarget;
                IsAngleTargetHeading = boatAction.IsAngleTargetHeading;
                Trim = boatAction.Trim;
                SailSwitchToGennaker = boatAction.SailSwitchToGennaker;
                PanicMode = boatAction.PanicMode;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("TapCheck : {0}, XAxis : {1}, AngleTarget : {2}, IsAngleTargetHeading : {3}, Trim : {4}, SailSwitchToGennaker : {5}, PanicMode : {6}",
                    TapCheck, XAxis, AngleTarget, IsAngleTargetHeading, Trim, SailSwitchToGennaker, PanicMode);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct SailsData
        {
            public float RemainingSwitchTimeS;
            public bool IsInGennaker;

            public SailsData Copy()
            {
                return new SailsData
                {
                    RemainingSwitchTimeS = RemainingSwitchTimeS,
                    IsInGennaker = IsInGennaker,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("RemainingSwitchTimeS : {0}, IsInGennaker : {1}",
                    RemainingSwitchTimeS, IsInGennaker);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct PenaltyData
        {
            public bool IsActive;
            /// <summary>
            /// Starts at 1 in the BoatState initializer while the penalty is inactive.
            /// </summary>
            public float Ratio;
            public float RemainingTimeS;

            public PenaltyData Copy()
            {
                return new PenaltyData
                {
                    IsActive = IsActive,
                    Ratio = Ratio,
                    RemainingTimeS = RemainingTimeS,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("IsActive : {0}, Ratio : {1}, RemainingTimeS : {2}",
                    IsActive, Ratio, RemainingTimeS);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct TrimData
        {
            /// <summary>
            /// Starts at 1 in the BoatState initializer.
            /// </summary>
            public float Ratio;

            public TrimData Copy()
            {
                return new TrimData
                {
                    Ratio = Ratio,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("Ratio : {0}",
                    Ratio);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct WindData
        {
            public float TwaDegrees;
            public float TwdDegrees;
            public float TwsKnots;

            /// <summary>
            /// A negative TWA counts as port tack. Zero and positive angles do not.
            /// </summary>
            public bool IsOnPortTack { get { return this.TwaDegrees < 0f; } }

            /// <summary>
            /// Strict comparison, so a TWA of exactly 90 or -90 counts as not upwind.
            /// </summary>
            public bool IsUpwind { get { return Mathf.Abs(this.TwaDegrees) < 90f; } }

            public WindData Copy()
            {
                return new WindData
                {
                    TwaDegrees = TwaDegrees,
                    TwdDegrees = TwdDegrees,
                    TwsKnots = TwsKnots,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("TwaDegrees : {0}, TwdDegrees : {1}, TwsKnots : {2}",
                    TwaDegrees, TwdDegrees, TwsKnots);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct TargetAngleData
        {
            /// <summary>
            /// Idle is 0, so a default-constructed TargetAngleData is Idle.
            /// </summary>
            public enum ActiveStatus : byte { Idle = 0, Release, Port, Stbd }

            public ActiveStatus Status;

            public TargetAngleData Copy()
            {
                return new TargetAngleData
                {
                    Status = Status,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("Status : {0}",
                    Status);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct RotationData
        {
            public float HeadingDegrees;
            public float Speed;

            public RotationData Copy()
            {
                return new RotationData
                {
                    HeadingDegrees = HeadingDegrees,
                    Speed = Speed,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("HeadingDegrees : {0}, Speed : {1}",
                    HeadingDegrees, Speed);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct AdvanceData
        {
            public Vector3D Position;
            public float SpeedKnots;
            public float Boost;

            public AdvanceData Copy()
            {
                return new AdvanceData
                {
                    Position = Position,
                    SpeedKnots = SpeedKnots,
                    Boost = Boost,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                // Boost is not included in this text.
                sb.AppendFormat("Position : {0}, SpeedKnots : {1}",
                    Position, SpeedKnots);
                return sb.Append(" }").ToString();
            }
        }

        [Serializable]
        public struct DriftData
        {
            public float SpeedKnots;
            public float Ratio;

            public DriftData Copy()
            {
                return new DriftData
                {
                    SpeedKnots = SpeedKnots,
                    Ratio = Ratio,
                };
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("{ ");
                sb.AppendFormat("Ratio : {0}, SpeedKnots : {1}",
                    Ratio, SpeedKnots);
                return sb.Append(" }").ToString();
            }
        }

        public BoatState()
        {
        }

        /// <summary>
        /// Sets only heading and position. Field initializers run before this body, so every other
        /// group keeps its neutral start values.
        /// </summary>
        public BoatState(float startHeading, Vector3D startPosition)
        {
            this.Rotation.HeadingDegrees = startHeading;
            this.Advance.Position = startPosition;
        }

        /// <summary>
        /// LastUpdate is not part of CopyTo, so it is copied here separately. A null original
        /// throws when CopyTo is called on it.
        /// </summary>
        public BoatState(BoatState original)
        {
            original.CopyTo(this);
            this.LastUpdate = original.LastUpdate;
        }

        /// <summary>
        /// An AngleTarget of NaN means no target. InputsManager uses the same convention.
        /// </summary>
        public ActionData Action = new ActionData
        {
            TapCheck = false,
            XAxis = XAxis.None,
            AngleTarget = float.NaN,
            Trim = false,
            SailSwitchToGennaker = false,
        };

        public SailsData Sails = new SailsData
        {
            RemainingSwitchTimeS = 0f,
            IsInGennaker = false,
        };

        public TrimData Trim = new TrimData
        {
            Ratio = 1f,
        };

        /// <summary>
        /// Both wind records start at 20 knots from direction 0 with a TWA of 0.
        /// </summary>
        public WindData Wind = new WindData
        {
            TwdDegrees = 0f,
            TwaDegrees = 0f,
            TwsKnots = 20f,
        };

        public WindData WindWithoutWindShadow = new WindData
        {
            TwdDegrees = 0f,
            TwaDegrees = 0f,
            TwsKnots = 20f,
        };

        public PenaltyData Penalty = new PenaltyData
        {
            IsActive = false,
            Ratio = 1f,
        };

        public TargetAngleData TargetAngle = new TargetAngleData
        {
            Status = TargetAngleData.ActiveStatus.Idle,
        };

        public RotationData Rotation = new RotationData
        {
            Speed = 0f,
            HeadingDegrees = 0f,
        };

        public AdvanceData Advance = new AdvanceData
        {
            Position = Vector3D.zero,
            SpeedKnots = 0f,
            Boost = 0f,
        };

        /// <summary>
        /// Drift starts with zero speed and a ratio of 0.
        /// </summary>
        public DriftData Drift = new DriftData
        {
            SpeedKnots = 0f,
            Ratio = 0f,
        };

        /// <summary>
        /// Run is not called here, so the ratios stay at 1 until something recomputes them.
        /// </summary>
        public BoatModification BoatModification = new BoatModification(0, 0, 0, null, null, null, 1f, 1f, 1f, 1f);

        public long TimeStampMs { get; set; }

        public bool IsServer { get; set; }

        public bool IsSimulatedBoat;

        public bool IsLimitedSpeedIA;

        /// <summary>
        /// TwdDegrees - TwaDegrees gives back the heading, because TWA is TWD minus heading wrapped
        /// by 360. Adding the apparent angle then gives an apparent wind direction in world
        /// degrees. For example, TWD 90 and heading 45 give a TWA of 45, and 90 - 45 = 45 is the
        /// heading. The sum is not wrapped into (-180, 180].
        /// </summary>
        public float AwaAngleDegrees { get { return Wind.TwdDegrees - Wind.TwaDegrees + GetAwaDegrees(); } }
        public int LegIndex { get; set; }

        public void CopyTo(BoatState other)
        {
            other.Action = Action.Copy();
            other.Sails = Sails.Copy();
            other.Trim = Trim.Copy();
            other.Wind = Wind.Copy();
            other.WindWithoutWindShadow = WindWithoutWindShadow.Copy();
            other.Penalty = Penalty.Copy();
            other.TargetAngle = TargetAngle.Copy();
            other.Rotation = Rotation.Copy();
            other.Advance = Advance.Copy();
            other.Drift = Drift.Copy();
            // BoatModification is a class, so a new copy keeps the two states from sharing one
            // record.
            other.BoatModification = this.BoatModification.Copy();

            other.TimeStampMs = TimeStampMs;
            other.IsServer = IsServer;
        }

        public BoatState Clone()
        {
            return new BoatState(this);
        }

        public void UpdateWind(float twdDegrees, float twsKnots, bool withoutWindShadow = true)
        {
            if (withoutWindShadow)
            {
                Wind.TwdDegrees = twdDegrees;
                Wind.TwsKnots = twsKnots;
            }
            else
            {
                WindWithoutWindShadow.TwdDegrees = twdDegrees;
                WindWithoutWindShadow.TwsKnots = twsKnots;
            }
        }

        /// <summary>
        /// Converts knots to m/s as 1852 m per nautical mile over 3600 s, so 10 knots is about
        /// 5.144 m/s.
        /// </summary>
        private const float pKt2ms = 1852.0f / 3600.0f;

        /// <summary>
        /// Builds the apparent wind as the true wind vector minus the boat's own motion, with u
        /// taken along the heading. For example, with TWA 60, TWS 10 and boat speed 5 knots: u =
        /// -5.144 * 0.5 - 2.572 = -5.144, and v = -5.144 * 0.866 = -4.455. That gives atan(0.866) =
        /// 40.9 degrees, with no correction since u &lt; 0. The apparent angle keeps the sign of
        /// the TWA.
        /// </summary>
        public float GetAwaDegrees()
        {
            float sBoat = Advance.SpeedKnots * pKt2ms;    // m/s
            float vTrue = -Wind.TwsKnots * pKt2ms;   // m/s
            float α = Wind.TwaDegrees * Mathf.Deg2Rad;

            float uApparentBoat = (vTrue * Mathf.Cos(α)) - sBoat;
            float vApparentBoat = vTrue * Mathf.Sin(α);

            // When u is exactly 0, the method returns 0 instead of dividing by zero.
            if (uApparentBoat == 0.0f)
                return 0.0f;
            else
                return Mathf.Atan(vApparentBoat / uApparentBoat) * Mathf.Rad2Deg + (uApparentBoat > 0.0f ? (vApparentBoat < 0.0f ? 180.0f : -180.0f) : 0.0f);
        }

        public void RecalculateTwa()
        {
            // Both wind records use the same current heading, so call this after the heading or
            // either TWD changes.
            Wind.TwaDegrees = _RecalculateTwa(Wind.TwdDegrees, this.Rotation.HeadingDegrees);
            WindWithoutWindShadow.TwaDegrees = _RecalculateTwa(WindWithoutWindShadow.TwdDegrees, this.Rotation.HeadingDegrees);
        }

        /// <summary>
        /// Wind must still hold the unshadowed wind when this runs, because it is saved first and
        /// then overwritten. A shadow with a TWS of 0 leaves Wind unchanged. TWA is not updated
        /// here, so call RecalculateTwa afterwards.
        /// </summary>
        public void ApplyWindShadow(WindShadow shadow)
        {
            WindWithoutWindShadow.TwsKnots = Wind.TwsKnots;
            WindWithoutWindShadow.TwdDegrees = Wind.TwdDegrees;

            if (shadow.Tws != 0)
            {
                Wind.TwsKnots = shadow.Tws;
                Wind.TwdDegrees = shadow.Twd;
            }
        }

        /// <summary>
        /// Wraps twd - heading into (-180, 180]. For example, twd 10 and heading 350 give -340 +
        /// 360 = 20, and twd 350 and heading 10 give 340 - 360 = -20. Only one 360 step is applied
        /// each way, so the difference must lie within (-540, 540].
        /// </summary>
        private float _RecalculateTwa(float twd, float heading)
        {
            float a = twd - heading;
            if (a > 180f)
                a -= 360f;
            if (a <= -180f)
                a += 360f;

            return a;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("{ ");
            sb.AppendFormat("Action : {0}", Action);
            sb.AppendFormat(", Sails : {0}", Sails);
            sb.AppendFormat(", Trim : {0}", Trim);
            sb.AppendFormat(", Wind : {0}", Wind);
            sb.AppendFormat(", WindWithoutWindShadow : {0}", WindWithoutWindShadow);
            sb.AppendFormat(", Penalty : {0}", Penalty);
            sb.AppendFormat(", TargetTwa : {0}", TargetAngle);
            sb.AppendFormat(", Rotation : {0}", Rotation);
            sb.AppendFormat(", Advance : {0}", Advance);
            sb.AppendFormat(", Drift : {0}", Drift);
            sb.AppendFormat(", BoatModification : {0}", BoatModification);
            sb.AppendFormat(", TimeStampMs : {0}", TimeStampMs);
            sb.AppendFormat(", IsServer : {0}", IsServer);
            return sb.Append(" }").ToString();
        }
    }
}
