/*
 * Stores each boat's upgrade levels and cosmetic choices and turns the levels into performance
 * ratios, using step sizes from a BoatConfig. BoatModification holds the levels and the derived
 * ratios. Run rewrites the ratios from the levels, and JsonUtility serializes all the public
 * fields. BoatModifications keeps one record per actor id. Add always calls Run before storing, so
 * stored ratios match the config passed at insert time. TryGetValue falls back to a shared default
 * whose ratios are all 1.
 */
using System.Collections.Generic;
using UnityEngine;
using AlvaRen.Common.Config;

namespace AlvaRen.Common
{
    [System.Serializable]
    public class BoatModification
    {
        public int DownwindSpeedLevel;
        public int UpwindSpeedLevel;
        public int ManeuverabilityLevel;
        public string SelectedColor;
        public string SelectedLogo;
        public string SelectedSponsor;
        public float DownwindSpeedRatio;
        public float UpwindSpeedRatio;
        public float RotationSpeedRatio;
        public float SailSwitchTimeRatio;

        /// <summary>
        /// The parameter defaults describe a neutral boat: zero levels, null cosmetics and ratios
        /// of 1. Ratios passed in are kept exactly as given until Run recomputes them from the
        /// levels.
        /// </summary>
        public BoatModification(int downwindSpeedLevel = 0, int upwindSpeedLevel = 0, int maneuverabilityLevel = 0, string selectedColor = null, string selectedLogo = null, string selectedSponsor = null,
            float downwindSpeedRatio = 1f, float upwindSpeedRatio = 1f, float rotationSpeedRatio = 1f, float sailSwitchTimeRatio = 1f, bool isInit = false)
        {
            this.DownwindSpeedLevel = downwindSpeedLevel;
            this.UpwindSpeedLevel = upwindSpeedLevel;
            this.ManeuverabilityLevel = maneuverabilityLevel;
            this.SelectedColor = selectedColor;
            this.SelectedLogo = selectedLogo;
            this.SelectedSponsor = selectedSponsor;
            this.DownwindSpeedRatio = downwindSpeedRatio;
            this.UpwindSpeedRatio = upwindSpeedRatio;
            this.RotationSpeedRatio = rotationSpeedRatio;
            this.SailSwitchTimeRatio = sailSwitchTimeRatio;
        }

        /// <summary>
        /// Plain sum of the three levels, e.g. levels 2, 1 and 3 give 6.
        /// </summary>
        public int CurrentLevel
        {
            get { return DownwindSpeedLevel + UpwindSpeedLevel + ManeuverabilityLevel; }
        }

        /// <summary>
        /// Call this again after changing any level, or the ratios keep their old values. Speed and
        /// rotation ratios grow linearly from 1: a level of 3 with a step of 0.05 gives 1.15. The
        /// sail switch time ratio shrinks by its step per maneuverability level and is floored at
        /// 0. For example, level 4 with a step of 0.3 gives 1 - 1.2 = -0.2, which is held at 0.
        /// </summary>
        public void Run(BoatConfig boatConfig)
        {
            DownwindSpeedRatio = 1f + DownwindSpeedLevel * boatConfig.Upgrade.BoatAdvSpeedDownwindModStep;
            UpwindSpeedRatio = 1f + UpwindSpeedLevel * boatConfig.Upgrade.BoatAdvSpeedUpwindModStep;
            RotationSpeedRatio = 1f + ManeuverabilityLevel * boatConfig.Upgrade.BoatRotSpeedModStep;
            SailSwitchTimeRatio = Mathf.Max(1f - ManeuverabilityLevel * boatConfig.Upgrade.BoatSailSwitchTimeModStep, 0f);
        }

        /// <summary>
        /// Carries the already computed ratios over unchanged; it does not call Run.
        /// </summary>
        public BoatModification Copy()
        {
            return new BoatModification(DownwindSpeedLevel, UpwindSpeedLevel, ManeuverabilityLevel, SelectedColor, SelectedLogo, SelectedSponsor, DownwindSpeedRatio, UpwindSpeedRatio, RotationSpeedRatio, SailSwitchTimeRatio, true);
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Reads nothing from this instance. It returns a freshly parsed object, or null when json
        /// is null or empty.
        /// </summary>
        public BoatModification FromJson(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                return JsonUtility.FromJson<BoatModification>(json);
            }
            return null;
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("{ ");
            // Ratios print with three decimals, except the sail switch time, which prints
            // unformatted. The first three values are levels and "Global" is CurrentLevel.
            sb.AppendFormat("DownSpeed: {0}, UpSpeed: {1}, Rotation: {2}, Global: {3}, DownSpeed: {4:0.000}, UpSpeed: {5:0.000}, Rotation: {6:0.000}, Sail switch time: {7}, Color: {8}, Logo: {9}, Sponsor: {10}",
                DownwindSpeedLevel, UpwindSpeedLevel, ManeuverabilityLevel, CurrentLevel, DownwindSpeedRatio, UpwindSpeedRatio, RotationSpeedRatio, SailSwitchTimeRatio, SelectedColor, SelectedLogo, SelectedSponsor);
            return sb.Append(" }").ToString();
        }
    }

    public class BoatModifications
    {
        private Dictionary<int, BoatModification> BoatModifiers;
        /// <summary>
        /// Static, so every BoatModifications shares it, and each constructor call replaces it with
        /// a new neutral record.
        /// </summary>
        private static BoatModification defaultModification;

        public BoatModifications()
        {
            BoatModifiers = new Dictionary<int, BoatModification>();
            defaultModification = new BoatModification();
        }

        /// <summary>
        /// Stores the caller's own instance, after Run has changed its ratios in place. An existing
        /// entry for the same actor is replaced.
        /// </summary>
        public void Add(int actorID, BoatModification boatModification, BoatConfig boatConfig)
        {
            boatModification.Run(boatConfig);

            if (BoatModifiers.ContainsKey(actorID))
            {
                BoatModifiers[actorID] = boatModification;
            }
            else
            {
                BoatModifiers.Add(actorID, boatModification);
            }
        }

        /// <summary>
        /// Returns false for an unknown actor but still fills bm with the shared default, so
        /// callers can read neutral ratios without a null check. That one object is handed out for
        /// every missing actor.
        /// </summary>
        public bool TryGetValue(int actorID, out BoatModification bm)
        {
            if (BoatModifiers.ContainsKey(actorID))
            {
                bm = BoatModifiers[actorID];
                return true;
            }
            else
            {
                bm = defaultModification;
                return false;
            }
        }
    }
}
