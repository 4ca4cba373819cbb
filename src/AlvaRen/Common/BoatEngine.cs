/*
 * Advances one boat's simulated state by one time step. Run checks its inputs, then calls in a
 * fixed order: sail switch, penalty and trim ratio updates, steering, forward advance and wind
 * drift. Each step reads fields that the earlier steps just wrote into the shared BoatState. The
 * nested handlers keep only per-call scratch data (a forward vector and reused prediction
 * objects), so persistent values live in BoatState, and tuning comes from BoatConfig and
 * BoatModification. Target speed chains the sail polar, trim and penalty. Steering can auto-turn
 * toward a requested TWA or heading by predicting the coast-down so it stops on the target.
 */
using System.Collections.Generic;
using AlvaRen.Common.Config;
using UnityEngine;
using AlvaRen.Common;

namespace AlvaRen.Common
{
	/// <summary>
	/// Cette classe correspond au moteur physique du bateau.
	/// - Entre : dernier état de BoatState, BoatConfig, rien d'autre.
	/// - Sortie : BoatState mis à jour.
	/// 
	/// BoatEngine relève donc d'une approche stateless, c'est à dire qu'il ne sait pas l'état qu'il
	/// gère ni ce qu'il doit en faire. Par design : il prend ces deux paramètres en entrée, modifie
	/// l'état du bateau, puis il le retourne tout de suite en sortie.
	/// 
	/// Ainsi grâce à cela, BoatEngine pourra être utilisé uniquement avec les bonnes entrées / sortie
	/// afin de predire un état suivant ; mais aussi pour un joueur actif, pour des bots... etc.
	/// </summary>
	public class BoatEngine
	{
		/// <summary>
		/// Handlers are public fields. Rotation, Advance and Drift are structs, so calling their
		/// methods mutates the copy stored here; a handler copied into a local would lose its
		/// forward vector and cached prediction objects.
		/// </summary>
		[Header("Handlers")]
		public SailsHandler Sails = new SailsHandler();

		public TrimHandler Trim = new TrimHandler();

		public PenaltyHandler Penalty = new PenaltyHandler();

		public AngleTargetHandler AngleTarget = new AngleTargetHandler();

		/// <summary>
		/// Left at its default value; its only fields are prediction objects it creates lazily on
		/// first use.
		/// </summary>
		public RotationHandler Rotation;

		public AdvanceHandler Advance = new AdvanceHandler
		{
			ForwardNormalized = Vector3D.zero
		};

		public DriftHandler Drift;

		/// <summary>
		/// Each construction replaces the static Instance, so Instance refers to the most recently
		/// constructed engine.
		/// </summary>
		public BoatEngine()
		{
			Instance = this;
		}

		public static BoatEngine Instance { get; private set; }

		/// <summary>
		/// Mutates boatState in place and returns the same reference. If the state, the config or
		/// the state's BoatModification is null, it returns null without touching anything.
		/// deltaTimeS is the step length in seconds.
		/// </summary>
		public BoatState Run(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
		{
			if (boatState == null || boatConfig == null || boatState.BoatModification == null)
			{
				return null;
			}


			// Sails runs first so the IsInGennaker value read later by _ComputeAdvance already
			// reflects this step's switch progress.
			_HandleSailActive(deltaTimeS, ref boatState, boatConfig, boatState.BoatModification);

			// Penalty and trim ratios must be updated before _ComputeAdvance reads them to scale
			// the target speed.
			_ComputePenalty(deltaTimeS, ref boatState, boatConfig);

			_ComputeTrim(deltaTimeS, ref boatState, boatConfig);


			// Rotation must precede advance, because _ComputeAdvance recomputes TWA from the new
			// heading and moves the boat along it.
			_ComputeRotation(deltaTimeS, ref boatState, boatConfig, boatState.BoatModification);


			_ComputeAdvance(deltaTimeS, ref boatState, boatConfig, boatState.BoatModification);

			// Drift runs last because its ratio depends on the advance speed just computed.
			_ComputeDrift(deltaTimeS, ref boatState, boatConfig);


			return boatState;
		}

		void _HandleSailActive(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig, BoatModification boatModification)
		{
			// A new switch starts only when no countdown is running and the commanded sail differs
			// from the current one, so toggling the command mid-switch does not restart the timer.
			if (boatState.Sails.RemainingSwitchTimeS == 0 && boatState.Action.SailSwitchToGennaker != boatState.Sails.IsInGennaker)
			{
				Sails.OnChangeCommand(ref boatState, boatConfig, boatModification);
			}

			Sails.HandleSailActive(deltaTimeS, ref boatState);
		}

		void _ComputePenalty(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
		{
			Penalty.Update(deltaTimeS, ref boatState, boatConfig);
		}

		void _ComputeTrim(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
		{
			Trim.Update(deltaTimeS, ref boatState, boatConfig);
		}

		void _ComputeRotation(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig, BoatModification boatModification)
		{
			// Panic is one-shot: the flag is cleared, rotation, advance and drift are zeroed, and
			// heading is set PanicModeHeadingDegrees off TWD on a side chosen by the TWA sign.
			// Example: TWD 0, TWA -30 and a setting of 45 give heading 45. Returning skips the
			// rest of steering for this step.
			if (boatState.Action.PanicMode)
			{
				boatState.Action.PanicMode = false;
				boatState.Rotation.Speed = 0;
				boatState.Advance.SpeedKnots = 0;
				boatState.Drift.Ratio = 0;
				boatState.Drift.SpeedKnots = 0;
				boatState.Rotation.HeadingDegrees = (boatState.Wind.TwaDegrees < 0f
					? boatConfig.Rotation.PanicModeHeadingDegrees
					: -boatConfig.Rotation.PanicModeHeadingDegrees) + boatState.Wind.TwdDegrees;

				boatState.RecalculateTwa();
				return;
			}


			// isAgainSpeed defaults to true, so with no input the target rotation speed is 0 and
			// the decel curve brings the turn to rest.
			bool shouldHandleTargetTwaAngle = false;
			bool shouldHandleTargetHeadingAngle = false;
			float nextRotationSpeed = 0;
			float originAngle = boatState.Wind.TwaDegrees;
			bool isAgainSpeed = true;

			bool wasATargetAngle = false;
			// Manual left/right input overrides auto-targeting. The target is force-cleared
			// (status Idle, AngleTarget NaN), and wasATargetAngle is set only so the XAxis branch
			// below picks the direction.
			if (boatState.Action.XAxis != XAxis.None)
			{
				// On veut pas se brosser à l'envers avec un targetting automatique sur le côté
				wasATargetAngle = true;
				AngleTarget.Deactivate(ref boatState, true);
			}
			else if (!float.IsNaN(boatState.Action.AngleTarget) && Mathf.Abs(boatState.Action.AngleTarget) < 181f)
			{
				if (boatState.Action.IsAngleTargetHeading)
				{
					AngleTarget.Activate(boatState.Rotation.HeadingDegrees, boatState.Action.AngleTarget, true, ref boatState);
				}
				else
				{
					AngleTarget.Activate(originAngle, boatState.Action.AngleTarget, false, ref boatState);
				}
			}
			else
			{
				boatState.TargetAngle.Status = BoatState.TargetAngleData.ActiveStatus.Idle;
			}

			// Status is non-Idle only after Activate ran this step, so manual input always falls
			// through to the XAxis branch below.
			if (boatState.TargetAngle.Status != BoatState.TargetAngleData.ActiveStatus.Idle)
			{
				wasATargetAngle = true;
				shouldHandleTargetTwaAngle = !boatState.Action.IsAngleTargetHeading;
				shouldHandleTargetHeadingAngle = boatState.Action.IsAngleTargetHeading;
			}

			originAngle = boatState.Wind.TwaDegrees;
			if (wasATargetAngle)
			{
				bool isTargetLeft = false;
				bool isTargetRight = false;
				if (shouldHandleTargetTwaAngle || shouldHandleTargetHeadingAngle)
				{
					isTargetLeft = boatState.TargetAngle.Status == BoatState.TargetAngleData.ActiveStatus.Port;
					isTargetRight = boatState.TargetAngle.Status == BoatState.TargetAngleData.ActiveStatus.Stbd;
				}
				else
				{
					isTargetLeft = boatState.Action.XAxis == XAxis.Left;
					isTargetRight = boatState.Action.XAxis == XAxis.Right;
				}

				// Port (left) maps to a negative rotation speed, which lowers heading, and Stbd
				// (right) to a positive one. If neither side is set, nextRotationSpeed stays 0.
				if (isTargetLeft != isTargetRight)
				{
					if (isTargetLeft)
					{
						nextRotationSpeed = -Rotation.GetSpeed(originAngle, boatState, boatConfig, boatModification);
						// The decel curve is used when the boat currently turns the opposite way
						// or faster than the new target; otherwise the accel curve is used.
						isAgainSpeed = Mathf.Sign(boatState.Rotation.Speed) != Mathf.Sign(nextRotationSpeed) || Mathf.Abs(boatState.Rotation.Speed) > Mathf.Abs(nextRotationSpeed);
					}
					else if (isTargetRight)
					{
						nextRotationSpeed = Rotation.GetSpeed(originAngle, boatState, boatConfig, boatModification);
						isAgainSpeed = Mathf.Sign(boatState.Rotation.Speed) != Mathf.Sign(nextRotationSpeed) || Mathf.Abs(boatState.Rotation.Speed) > Mathf.Abs(nextRotationSpeed);
					}
				}
			}

			if (boatState.Action.TapCheck)
			{
				// Caps the magnitude at TapForcedSpeed and keeps the sign; a zero target stays
				// zero.
				nextRotationSpeed = Mathf.Min(boatConfig.Rotation.TapForcedSpeed, Mathf.Abs(nextRotationSpeed)) * Mathf.Sign(nextRotationSpeed);
			}

			if (boatState.Rotation.Speed != nextRotationSpeed)
			{
				float accel = isAgainSpeed ? Rotation.GetDecel(originAngle, boatConfig) : Rotation.GetAccel(originAngle, boatConfig);
				// Each step closes a fraction accel*dt of the remaining gap, giving an exponential
				// approach. Because the lerp is unclamped, a product above 1 overshoots the
				// target.
				boatState.Rotation.Speed = Mathf.LerpUnclamped(boatState.Rotation.Speed, nextRotationSpeed, accel * deltaTimeS);
			}

			// Heading is kept in (-180, 180]. For example, 170 plus a 20 degree turn gives 190,
			// which wraps to -170.
			boatState.Rotation.HeadingDegrees += boatState.Rotation.Speed * deltaTimeS;
			while (boatState.Rotation.HeadingDegrees > 180f)
			{
				boatState.Rotation.HeadingDegrees -= 360f;
			}
			while (boatState.Rotation.HeadingDegrees <= -180f)
			{
				boatState.Rotation.HeadingDegrees += 360f;
			}

			// Arrival checks run after integration so they see this step's new heading.
			if (shouldHandleTargetTwaAngle)
			{
				_CheckTargetTwa(deltaTimeS, ref boatState, boatConfig);
			}
			else if (shouldHandleTargetHeadingAngle)
			{
				_CheckTargetHeading(deltaTimeS, ref boatState, boatConfig);
			}
		}

		/// <summary>
		/// Ends a TWA auto-turn when the target is reached or passed, or when a simulated
		/// coast-down predicts a stop close to it. Arrival snaps to the target; otherwise the
		/// target is released.
		/// </summary>
		void _CheckTargetTwa(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
		{
			float targetTwa = boatState.Action.AngleTarget;
			float originHeading = boatState.Rotation.HeadingDegrees;
			float twd = boatState.Wind.TwdDegrees;
			// TWA is TWD minus heading, so a positive heading turn lowers TWA. That is why the
			// passed-target test below compares equal signs.
			float currTwa = twd - originHeading; ///!\ Not MOD not repeat here ! We want negative twa from -180 to -1,and positive from 0 to 180
			while (currTwa > 180f)
			{
				currTwa -= 360f;
			}
			while (currTwa <= -180f)
			{
				currTwa += 360f;
			}

			var distAngle = BoatEngineUtils.GetSignedAngleDegreesDiff(currTwa, targetTwa);
			// Example: TWA 40 and target 45 give distance +5. Reaching it needs a negative
			// rotation speed (Port), so a positive speed here means the target lies behind.
			if (Mathf.Abs(distAngle) < boatConfig.Rotation.TwaTargetAngleDegreesStopThreshold || Mathf.Sign(distAngle) == Mathf.Sign(boatState.Rotation.Speed))
			{
				AngleTarget.Deactivate(ref boatState, isArrived : true);
				return;
			}

			// On simule le mouvement d'une Coroutine si la rotation s'arrêtait sur une vitesse donnee
			var simuData = Rotation.CheckTwaTargetReachedIfRelease(deltaTimeS, currTwa, targetTwa, twd, originHeading, boatState.Rotation.Speed, boatConfig);

			// Si on sait que c'est un arret pour la cible
			if (simuData != null)
			{
				// Iteration 0 means the stop is predicted within one step, so the simulated TWA is
				// tested for a snap. A hit at any later iteration releases the target and lets
				// deceleration finish the turn.
				if (simuData.IterationIndex == 0)
				{
					var simuDistAngle = BoatEngineUtils.GetSignedAngleDegreesDiff(simuData.OutTwa, targetTwa);
					distAngle = simuDistAngle;
					if (Mathf.Abs(simuDistAngle) < boatConfig.Rotation.TwaTargetAngleDegreesStopThreshold || Mathf.Sign(distAngle) == Mathf.Sign(boatState.Rotation.Speed))
					{
						AngleTarget.Deactivate(ref boatState, isArrived : true);
						return;
					}
				}

				// A non-arrived deactivation sets status Release and keeps AngleTarget.
				AngleTarget.Deactivate(ref boatState);
			}
		}

		/// <summary>
		/// Same flow as _CheckTargetTwa but in heading space. There a positive distance needs a
		/// positive rotation speed, so the passed-target test compares unequal signs.
		/// </summary>
		void _CheckTargetHeading(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
		{
			float targetHeading = boatState.Action.AngleTarget;
			float originHeading = boatState.Rotation.HeadingDegrees;
			float twd = boatState.Wind.TwdDegrees;
			// This twa only feeds the prediction call below.
			float twa = twd - originHeading; ///!\ Not MOD not repeat here ! We want negative twa from -180 to -1,and positive from 0 to 180
			while (twa > 180f)
			{
				twa -= 360f;
			}
			while (twa <= -180f)
			{
				twa += 360f;
			}

			var distAngle = BoatEngineUtils.GetSignedAngleDegreesDiff(originHeading, targetHeading);
			if (Mathf.Abs(distAngle) < boatConfig.Rotation.TwaTargetAngleDegreesStopThreshold || Mathf.Sign(distAngle) != Mathf.Sign(boatState.Rotation.Speed))
			{
				AngleTarget.Deactivate(ref boatState, isArrived : true);
				return;
			}

			// On simule le mouvement d'une Coroutine si la rotation s'arrêtait sur une vitesse donnee
			var simuData = Rotation.CheckHeadingTargetReachedIfRelease(deltaTimeS, originHeading, targetHeading, twd, twa, boatState.Rotation.Speed, boatConfig);

			// Si on sait que c'est un arret pour la cible
			if (simuData != null)
			{
				if (simuData.IterationIndex == 0)
				{
					var simuDistAngle = BoatEngineUtils.GetSignedAngleDegreesDiff(simuData.OutHeading, targetHeading);
					distAngle = simuDistAngle;
					if (Mathf.Abs(simuDistAngle) < boatConfig.Rotation.TwaTargetAngleDegreesStopThreshold || Mathf.Sign(distAngle) != Mathf.Sign(boatState.Rotation.Speed))
					{
						AngleTarget.Deactivate(ref boatState, isArrived : true);
						return;
					}
				}

				AngleTarget.Deactivate(ref boatState);
			}
		}

		/// <summary>
		/// Recomputes TWA from the new heading, builds a target speed, eases the current speed
		/// toward it, then moves the position.
		/// </summary>
		void _ComputeAdvance(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig, BoatModification boatModification)
		{
			// On calcul le nouvel angle relatif
			boatState.Wind.TwaDegrees = boatState.Wind.TwdDegrees - boatState.Rotation.HeadingDegrees;
			while (boatState.Wind.TwaDegrees > 180f)
			{
				boatState.Wind.TwaDegrees -= 360f;
			}
			while (boatState.Wind.TwaDegrees <= -180f)
			{
				boatState.Wind.TwaDegrees += 360f;
			}


			// et la nouvelle vitesse
			float origAdvanceSpeed = boatState.Advance.SpeedKnots;
			// Target speed is the sail polar at the current TWA and wind speed, scaled by trim,
			// then by penalty.
			float nextAdvanceSpeed = Penalty.GetAdvanceSpeed
				(Trim.GetAdvanceSpeed
					(Sails.GetTargetSpeed(boatState, boatConfig, boatModification), boatState, boatConfig), boatState, boatConfig);

			if (boatState.Advance.Boost > 0f)
			{
				// Boost is a fraction: 0.25 raises the target by 25 percent. Zero or negative
				// boost leaves it unchanged.
				nextAdvanceSpeed += nextAdvanceSpeed * boatState.Advance.Boost;
			}

			// Speeding up and slowing down use different TWA-dependent rates; equal speeds skip
			// the lerp.
			if (origAdvanceSpeed < nextAdvanceSpeed)
			{
				boatState.Advance.SpeedKnots = Mathf.LerpUnclamped(origAdvanceSpeed, nextAdvanceSpeed, Advance.GetAccel(boatState.Wind.TwaDegrees, boatConfig) * deltaTimeS);
			}
			else if (origAdvanceSpeed > nextAdvanceSpeed)
			{
				boatState.Advance.SpeedKnots = Mathf.LerpUnclamped(origAdvanceSpeed, nextAdvanceSpeed, Advance.GetDecel(boatState.Wind.TwaDegrees, boatConfig) * deltaTimeS);
			}


			// Position moves with the speed just set.
			Advance.Update(deltaTimeS, ref boatState, boatConfig);
		}

		void _ComputeDrift(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
		{
			Drift.Update(deltaTimeS, ref boatState, boatConfig);
		}

		/// <summary>
		/// Runs the timed switch between jib and gennaker and looks up polar target speeds.
		/// </summary>
		public class SailsHandler
		{
			public enum ActiveState
			{
				Idle,
				Changing,
				Changed
			}

			/// <summary>
			/// Counts down the switch timer and returns the phase. Outside a network room, or with
			/// no NetworkManager, it also drives IsInGennaker: the old sail during the countdown,
			/// the commanded sail once it ends. Inside a room, IsInGennaker is left unchanged here.
			/// </summary>
			public ActiveState HandleSailActive(float deltaTimeS, ref BoatState boatState)
			{
				if (boatState.Sails.RemainingSwitchTimeS > 0)
				{
					boatState.Sails.RemainingSwitchTimeS -= deltaTimeS;
					if (boatState.Sails.RemainingSwitchTimeS > 0)
					{
						// On change l'etat uniquement en simulation locale.
						if (NetworkManager.Instance == null || !NetworkManager.Instance.InRoom)
						{
							boatState.Sails.IsInGennaker = !boatState.Action.SailSwitchToGennaker;
						}
						return ActiveState.Changing;
					}

					// On change l'etat uniquement en simulation locale.
					boatState.Sails.RemainingSwitchTimeS = 0;
					if (NetworkManager.Instance == null || !NetworkManager.Instance.InRoom)
					{
						boatState.Sails.IsInGennaker = boatState.Action.SailSwitchToGennaker;
					}
					return ActiveState.Changed;
				}

				// Reset global de l'etat
				if (NetworkManager.Instance == null || !NetworkManager.Instance.InRoom)
				{
					boatState.Sails.IsInGennaker = boatState.Action.SailSwitchToGennaker;
				}
				boatState.Sails.RemainingSwitchTimeS = 0;
				return ActiveState.Idle;
			}

			public void OnChangeCommand(ref BoatState boatState, BoatConfig boatconfig, BoatModification boatModification)
			{
				// A SailSwitchTimeRatio of 0 gives no countdown, so the Idle branch of
				// HandleSailActive applies the new sail in the same step.
				boatState.Sails.RemainingSwitchTimeS = boatconfig.Sails.SailSwitchTimeS * boatModification.SailSwitchTimeRatio;
			}

			// TWS is in knots
			public float GetTargetSpeed(BoatState boatState, BoatConfig boatconfig, BoatModification boatModification)
			{
				// The upwind ratio applies only when |TWA| < 90; exactly ±90 and beyond counts as
				// downwind.
				return GetTargetSpeed(boatconfig, boatState.Wind.TwaDegrees, boatState.Wind.TwsKnots, boatState.Sails.IsInGennaker) *
				       (boatState.Wind.TwaDegrees < 90 && boatState.Wind.TwaDegrees > -90 ? boatModification.UpwindSpeedRatio : boatModification.DownwindSpeedRatio);
			}

			// TWS is in knots
			public float GetTargetSpeed(BoatConfig boatconfig, float twaDegrees, float twsKnots, bool isInGennaker)
			{
				List<BoatConfig.SailSetup.VppSetup> vpps = isInGennaker ? boatconfig.Sails.Gennaker.Vpps : boatconfig.Sails.Jib.Vpps;
				int vppsLen = vpps.Count;
				if (vppsLen == 0) return 0;

				BoatConfig.SailSetup.VppSetup vpp;
				if (vppsLen == 1 || vpps[0].SpeedRefKnots >= twsKnots)
				{
					vpp = vpps[0];
					return BoatEngineUtils.Evaluate(twaDegrees, vpp.SpeedKnotsOverTwaDegrees) * twsKnots / vpp.SpeedRefKnots;
				}

				if (vpps[vppsLen - 1].SpeedRefKnots <= twsKnots)
				{
					vpp = vpps[vppsLen - 1];
					return BoatEngineUtils.Evaluate(twaDegrees, vpp.SpeedKnotsOverTwaDegrees) * twsKnots / vpp.SpeedRefKnots;
				}

				BoatConfig.SailSetup.VppSetup lowerVpp = vpps[0];
				BoatConfig.SailSetup.VppSetup upperVpp = vpps[1];
				int i = 0;
				// Finds the first polar whose reference exceeds tws; the range checks above ensure
				// one exists in a sorted list.
				for (i = 1; i < vppsLen; i++)
				{
					vpp = vpps[i];
					if (vpp.SpeedRefKnots > twsKnots)
					{
						upperVpp = vpp;
						lowerVpp = vpps[i - 1];
						break;
					}
				}

				float lowerSpeed = BoatEngineUtils.Evaluate(twaDegrees, lowerVpp.SpeedKnotsOverTwaDegrees);
				float upperSpeed = BoatEngineUtils.Evaluate(twaDegrees, upperVpp.SpeedKnotsOverTwaDegrees);

				// Example: references 10 and 20 with tws 15 give t = 0.5, halfway between the two
				// polar speeds.
				return Mathf.LerpUnclamped(lowerSpeed, upperSpeed, (twsKnots - lowerVpp.SpeedRefKnots) / (upperVpp.SpeedRefKnots - lowerVpp.SpeedRefKnots));
			}
		}

		/// <summary>
		/// Blends between full speed and a reduced fraction of it depending on whether a penalty is
		/// active.
		/// </summary>
		public class PenaltyHandler
		{
			public void Update(float deltaTimeS, ref BoatState boatState, BoatConfig boatconfig)
			{
				if (boatState.Penalty.IsActive)
				{
					// Ratio eases toward 0 while penalised and back to 1 otherwise. Mathf.Lerp
					// clamps its factor, so damping*dt of 1 or more snaps straight there.
					boatState.Penalty.Ratio = Mathf.Lerp(boatState.Penalty.Ratio, 0, boatconfig.Penalty.DecelerationDamping * deltaTimeS);
				}
				else
				{
					boatState.Penalty.Ratio = Mathf.Lerp(boatState.Penalty.Ratio, 1, boatconfig.Penalty.AccelerationDamping * deltaTimeS);
				}
			}

			public float GetAdvanceSpeed(float origSpeed, BoatState boatState, BoatConfig boatconfig)
			{
				// Ratio 1 gives full speed and ratio 0 gives origSpeed*SpeedRatio. For example,
				// SpeedRatio 0.5 at ratio 0.5 gives 75 percent.
				return Mathf.Lerp(origSpeed * boatconfig.Penalty.SpeedRatio, origSpeed, boatState.Penalty.Ratio);
			}
		}

		public class TrimHandler
		{
			public void Update(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
			{
				if (boatState.Action.Trim)
				{
					// While trimming, the ratio eases toward 1 minus the TWA curve, so a curve
					// value of 0.3 settles at 0.7. Releasing trim eases it back to 1.
					boatState.Trim.Ratio = Mathf.Lerp(boatState.Trim.Ratio, 1 - BoatEngineUtils.Evaluate(boatState.Wind.TwaDegrees, boatConfig.Trim.RatioMutiplicatorOverTwa), boatConfig.Trim.DecelerationDamping * deltaTimeS);
				}
				else
				{
					boatState.Trim.Ratio = Mathf.Lerp(boatState.Trim.Ratio, 1, boatConfig.Trim.AccelerationDamping * deltaTimeS);
				}
			}

			public float GetAdvanceSpeed(float origSpeed, BoatState boatState, BoatConfig boatConfig)
			{
				return Mathf.Lerp(origSpeed * boatConfig.Trim.SpeedRatio, origSpeed, boatState.Trim.Ratio);
			}
		}

		public class AngleTargetHandler
		{
			/// <summary>
			/// Normalises the target to (-180, 180] and picks the turn side from the signed
			/// shortest distance. For a heading target a positive distance means Stbd; for a TWA
			/// target it means Port, since raising TWA requires lowering heading. Example: heading
			/// 170 toward -170 is +20, so Stbd.
			/// </summary>
			public void Activate(float origAngle, float targetAngle, bool isHeading, ref BoatState boatState)
			{
				while (targetAngle > 180f)
				{
					targetAngle -= 360f;
				}
				while (targetAngle <= -180f)
				{
					targetAngle += 360f;
				}

				float distance = BoatEngineUtils.GetSignedAngleDegreesDiff(origAngle, targetAngle);
				if (isHeading)
				{
					boatState.TargetAngle.Status = distance >= 0 && distance < 180 ? BoatState.TargetAngleData.ActiveStatus.Stbd : BoatState.TargetAngleData.ActiveStatus.Port;
				}
				else
				{
					boatState.TargetAngle.Status = distance >= 0 && distance < 180 ? BoatState.TargetAngleData.ActiveStatus.Port : BoatState.TargetAngleData.ActiveStatus.Stbd;
				}

				// Si on a une rotation dont le signe est different de la direction à prendre, on stop l'aghl
				if (boatState.TargetAngle.Status == BoatState.TargetAngleData.ActiveStatus.Port && boatState.Rotation.Speed > 0 ||
				    boatState.TargetAngle.Status == BoatState.TargetAngleData.ActiveStatus.Stbd && boatState.Rotation.Speed < 0)
				{
					boatState.Rotation.Speed = 0;
				}
			}

			/// <summary>
			/// An Idle status returns immediately. Arrival snaps to the exact target, zeroes
			/// rotation and goes Idle. Forcing goes Idle without snapping. Otherwise the status
			/// becomes Release. AngleTarget becomes NaN only when ending Idle, which stops Run from
			/// re-activating it.
			/// </summary>
			public void Deactivate(ref BoatState boatState, bool shouldForce=false, bool isArrived = false)
			{
				if(boatState.TargetAngle.Status == BoatState.TargetAngleData.ActiveStatus.Idle) return;

				if (isArrived)
				{
					if (!float.IsNaN(boatState.Action.AngleTarget))
					{
						if (boatState.Action.IsAngleTargetHeading)
						{
							if (boatState.Action.AngleTarget != boatState.Rotation.HeadingDegrees)
							{
								boatState.Rotation.HeadingDegrees = boatState.Action.AngleTarget;
								boatState.RecalculateTwa();
							}
						}
						else
						{
							if (boatState.Action.AngleTarget != boatState.Wind.TwaDegrees)
							{
								boatState.Wind.TwaDegrees = boatState.Action.AngleTarget;
								// Example: TWD 10 and target TWA 45 give heading -35.
								boatState.Rotation.HeadingDegrees = boatState.Wind.TwdDegrees - boatState.Wind.TwaDegrees;
								while (boatState.Rotation.HeadingDegrees > 180f)
								{
									boatState.Rotation.HeadingDegrees -= 360f;
								}
								while (boatState.Rotation.HeadingDegrees <= -180f)
								{
									boatState.Rotation.HeadingDegrees += 360f;
								}
							}
						}
					}
					boatState.Rotation.Speed = 0f;

					boatState.TargetAngle.Status = BoatState.TargetAngleData.ActiveStatus.Idle;
				}
				else if(shouldForce)
				{
					boatState.TargetAngle.Status = BoatState.TargetAngleData.ActiveStatus.Idle;
				}
				else
				{
					// Status is known to be non-Idle here, so this always yields Release.
					boatState.TargetAngle.Status = boatState.TargetAngle.Status != BoatState.TargetAngleData.ActiveStatus.Idle
						? BoatState.TargetAngleData.ActiveStatus.Release
						: BoatState.TargetAngleData.ActiveStatus.Idle;
				}

				if (boatState.TargetAngle.Status == BoatState.TargetAngleData.ActiveStatus.Idle)
				{
					boatState.Action.AngleTarget = float.NaN;
				}
			}
		}

		/// <summary>
		/// Its only state is two lazily created result objects that are reused. A returned object
		/// is overwritten by the next prediction call, so read it before calling again.
		/// </summary>
		public struct RotationHandler
		{
			public class SimulatedTwaTargetData
			{
				public float OutTwa;
				public int IterationIndex;
			}

			public class SimulatedHeadingTargetData
			{
				public float OutHeading;
				public int IterationIndex;
			}

			private SimulatedTwaTargetData m_targetTwaData;
			private SimulatedHeadingTargetData m_targetHeadingData;

			public float GetAccel(float twa, BoatConfig boatConfig)
			{
				return BoatEngineUtils.Evaluate(twa, boatConfig.Rotation.AccelerationDampingRatioOverTwa) * boatConfig.Rotation.BaseAccelerationDamping;
			}

			public float GetDecel(float twa, BoatConfig boatConfig)
			{
				return BoatEngineUtils.Evaluate(twa, boatConfig.Rotation.DecelerationDampingRatioOverTwa) * boatConfig.Rotation.BaseDecelerationDamping;
			}

			public float GetSpeed(float twa, BoatState boatState, BoatConfig boatConfig, BoatModification boatModification)
			{
				// Turn rate scales with boat speed over AdvanceSpeedRefKnots, clamped to
				// [MinSpeedPercent, 1]. For example, 4 knots with ref 8 gives half of BaseSpeed
				// times RotationSpeedRatio; a stopped boat still turns at the minimum percent.
				return boatConfig.Rotation.BaseSpeed * boatModification.RotationSpeedRatio *
				       Mathf.Clamp(Mathf.Abs(boatState.Advance.SpeedKnots) / boatConfig.Rotation.AdvanceSpeedRefKnots, boatConfig.Rotation.MinSpeedPercent, 1f);
			}

			// Retourne null si l'etat ne changera pas avec le temps
			public SimulatedTwaTargetData CheckTwaTargetReachedIfRelease(float deltaTimeS, float twa, float targetTwa, float twd, float heading, float rotSpeed, BoatConfig boatConfig)
			{
				// Simulates releasing the turn: each iteration decays rotSpeed by the decel rate,
				// advances heading and estimates the remaining coast angle. It returns the first
				// iteration whose coast angle covers the gap to targetTwa, or null if none does
				// within AutoSimulationMaxNumIterations.
				int maxLodNumIterations = boatConfig.Rotation.AutoSimulationMaxNumIterations;
				for (int i = 0; i < maxLodNumIterations; i++)
				{
					// On continue la decel => heading OK
					var origTwa = twa;
					twa = twd - heading; //!\ Not MOD not repeat here
					while (twa > 180f)
					{
						twa -= 360f;
					}
					while (twa <= -180f)
					{
						twa += 360f;
					}
					rotSpeed = Mathf.LerpUnclamped(rotSpeed, 0f, GetDecel(origTwa, boatConfig) * deltaTimeS);
					heading += rotSpeed * deltaTimeS;

					// With speed decaying at rate k per second, the total remaining angle tends to
					// speed/k. For example, 20 deg/s at decel 4 leaves about 5 degrees.
					float extraAngle = Mathf.Abs(rotSpeed / GetDecel(twa, boatConfig));

					// On predit si on sera largué & stopped au plus tard avec le prochain deltaTime.
					if (extraAngle - Mathf.Abs(targetTwa - twa) > 0)
					{
						if (m_targetTwaData == null)
						{
							m_targetTwaData = new SimulatedTwaTargetData();
						}

						m_targetTwaData.OutTwa = twa;
						m_targetTwaData.IterationIndex = i;
						return m_targetTwaData;
					}
				}

				return null;
			}

			// Retourne null si l'etat ne changera pas avec le temps
			public SimulatedHeadingTargetData CheckHeadingTargetReachedIfRelease(float deltaTimeS, float heading, float targetHeading, float twd, float twa, float rotSpeed, BoatConfig boatConfig)
			{
				// Heading-space counterpart. It ends when the simulated heading is within the stop
				// threshold or has passed the target (distance sign differs from speed sign),
				// without a coast-angle estimate.
				int maxLodNumIterations = boatConfig.Rotation.AutoSimulationMaxNumIterations;
				for (int i = 0; i < maxLodNumIterations; i++)
				{
					// On continue la decel => heading OK
					var origTwa = twa;
					twa = twd - heading; //!\ Not MOD not repeat here
					while (twa > 180f)
					{
						twa -= 360f;
					}
					while (twa <= -180f)
					{
						twa += 360f;
					}
					rotSpeed = Mathf.LerpUnclamped(rotSpeed, 0f, GetDecel(origTwa, boatConfig) * deltaTimeS);

					heading += rotSpeed * deltaTimeS;
					float distAngle = BoatEngineUtils.GetSignedAngleDegreesDiff(heading, targetHeading);

					// On predit si on sera largué & stopped au plus tard avec le prochain deltaTime.
					if (Mathf.Abs(distAngle) < boatConfig.Rotation.TwaTargetAngleDegreesStopThreshold  || Mathf.Sign(distAngle) != Mathf.Sign(rotSpeed))
					{
						if (m_targetHeadingData == null)
						{
							m_targetHeadingData = new SimulatedHeadingTargetData();
						}

						m_targetHeadingData.OutHeading = heading;
						m_targetHeadingData.IterationIndex = i;
						return m_targetHeadingData;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Holds the last computed forward unit vector, rewritten on each Update.
		/// </summary>
		public struct AdvanceHandler
		{
			public Vector3D ForwardNormalized;

			public void Update(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
			{
				// Heading 0 points along +x and heading 90 along +z.
				float rad = boatState.Rotation.HeadingDegrees * Mathf.Deg2Rad;
				ForwardNormalized.x = Mathf.Cos(rad);
				ForwardNormalized.y = 0;
				ForwardNormalized.z = Mathf.Sin(rad);
				ForwardNormalized.Normalize();


				float speed = boatState.Advance.SpeedKnots * boatConfig.Advance.SpeedFactor;
				// A non-positive SpeedLimitKnots disables the cap, which applies after
				// SpeedFactor. Constants.KnotsMs converts the result to world units per second.
				if (boatConfig.Advance.SpeedLimitKnots > 0 && speed > boatConfig.Advance.SpeedLimitKnots)
				{
					speed = boatConfig.Advance.SpeedLimitKnots;
				}
				boatState.Advance.Position += ForwardNormalized * (speed * Constants.KnotsMs * deltaTimeS); // knots to Unity Units (aka meters)
			}

			public float GetAccel(float twa, BoatConfig boatConfig)
			{
				return BoatEngineUtils.Evaluate(twa, boatConfig.Advance.AccelerationDampingRatioOverTwa) * boatConfig.Advance.BaseAccelerationDamping;
			}

			public float GetDecel(float twa, BoatConfig boatConfig)
			{
				return BoatEngineUtils.Evaluate(twa, boatConfig.Advance.DecelerationDampingRatioOverTwa) * boatConfig.Advance.BaseDecelerationDamping;
			}
		}

		/// <summary>
		/// Pushes the boat along the wind-direction axis, most strongly when it is slow.
		/// </summary>
		public struct DriftHandler
		{
			public Vector3D ForwardNormalized;

			public void Update(float deltaTimeS, ref BoatState boatState, BoatConfig boatConfig)
			{
				// Drift
				if (boatState.Advance.SpeedKnots > boatConfig.Drift.SpeedKnotsThreshold)
				{
					boatState.Drift.Ratio = Mathf.Lerp(boatState.Drift.Ratio, 0, boatConfig.Drift.DecelerationDamping * deltaTimeS);
				}
				else
				{
					boatState.Drift.Ratio = Mathf.Lerp(boatState.Drift.Ratio, 1, boatConfig.Drift.AccelerationDamping * deltaTimeS);
				}

				float rad = boatState.Wind.TwdDegrees * Mathf.Deg2Rad;
				ForwardNormalized.x = Mathf.Cos(rad);
				ForwardNormalized.y = 0;
				ForwardNormalized.z = Mathf.Sin(rad);
				ForwardNormalized.Normalize();


				// Example: MaxSpeedKnots 2, ratio 0.5, TWS 20 and reference 10 give 2 knots.
				boatState.Drift.SpeedKnots = boatConfig.Drift.MaxSpeedKnots * boatState.Drift.Ratio * (boatState.Wind.TwsKnots / boatConfig.Drift.WindSpeedReferenceKnots);
				float speed = boatState.Drift.SpeedKnots * boatConfig.Advance.SpeedFactor;
				if (boatConfig.Advance.SpeedLimitKnots > 0 && speed > boatConfig.Advance.SpeedLimitKnots)
				{
					speed = boatConfig.Advance.SpeedLimitKnots;
				}
				// Subtracted, so displacement runs opposite to the TWD vector. It uses the same
				// speed factor and limit as advance.
				boatState.Advance.Position -= ForwardNormalized * (speed * Constants.KnotsMs * deltaTimeS); // knots to Unity Units (aka meters)
			}
		}
	}
}
