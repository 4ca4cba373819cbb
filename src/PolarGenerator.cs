/*
 * Draws a boat's speed polar for a chosen wind speed with line renderers: a jib curve drawn upwind
 * and a gennaker curve drawn downwind, each mirrored across the vertical axis, plus a line from
 * the origin toward each best VMG angle. Moving the wind slider calls LoadPolars, which asks the
 * simulation for speeds by angle and the VMG singleton for the best angles. LoadPolars then
 * updates the labels and calls Refresh for each polar, and Refresh scales every speed against a 30
 * knot maximum to fit maxRadius.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AlvaRen.Common;
using AlvaRen.Common.Config;

public class PolarGenerator : MonoBehaviour
{
    /// <summary>
    /// Speeds keyed by angle in whole degrees from 0 upward, plus the angle and speed with the best
    /// VMG.
    /// </summary>
    public struct Polar
    {
        public Dictionary<int, float> polarPoints;
        public KeyValuePair<int, float> bestVMG;

        public Polar(float[] polarSpeeds)
        {
            polarPoints = new Dictionary<int, float>();
            // The pair (0, 0) stands for no best angle; the generator's SetBestVMG clears the best
            // line when the key is 0.
            bestVMG = new KeyValuePair<int, float>(0, 0);

            if (polarSpeeds != null)
            {
                for (int index = 0; index < polarSpeeds.Length; index++)
                {
                    float speed = polarSpeeds[index];
                    // The array index becomes the angle key, so element 45 holds the speed at 45
                    // degrees.
                    polarPoints.Add(index, speed);
                }
            }
        }

        public override string ToString()
        {
            string polarString = string.Empty;

            foreach (var kvp in polarPoints)
            {
                polarString += string.Format("[{0}:{1:0.00}] ", kvp.Key, kvp.Value);
            }

            polarString += string.Format("// BEST: [{0}:{1:0.00}]", bestVMG.Key, bestVMG.Value);

            return polarString;
        }

        public void SetBestVMG(float bestVMGAngle)
        {
            // The best angle is rounded to the nearest whole degree so it can match a key: 41.6
            // becomes 42. An angle outside the array keeps the previous best value.
            int rounded = Mathf.RoundToInt(bestVMGAngle);

            if (polarPoints.ContainsKey(rounded))
            {
                bestVMG = new KeyValuePair<int, float>(rounded, polarPoints[rounded]);
            }
        }
    }

    private float normalizedRadius;
    private bool toggleOn;

    [Header("Upwind lines")]
    [SerializeField]
    private LineRenderer polarUpLineRenderer;
    [SerializeField]
    private LineRenderer polarUpSymmetryLineRenderer;
    [SerializeField]
    private LineRenderer polarBestUpLineRenderer;

    [Header("Downwind lines")]
    [SerializeField]
    private LineRenderer polarDownLineRenderer;
    [SerializeField]
    private LineRenderer polarDownSymmetryLineRenderer;
    [SerializeField]
    private LineRenderer polarBestDownLineRenderer;

    [Header("Wind slider")]
    [SerializeField]
    private GameObject polarUIContainer;
    [SerializeField]
    private Slider polarWindSlider;
    [SerializeField]
    private TextMeshProUGUI polarWindSpeed;

    [Header("VMG texts")]
    [SerializeField]
    private TextMeshProUGUI VMGUp;
    [SerializeField]
    private TextMeshProUGUI VMGDown;

    [SerializeField]
    private float maxRadius = 20f;
    /// <summary>
    /// Speed that maps to maxRadius; LoadPolars sets it to 30, so a 15 knot point is drawn at 10
    /// when maxRadius is 20.
    /// </summary>
    private float maxValue;
    [SerializeField]
    private Polar jibPolar;
    [SerializeField]
    private Polar gennakerPolar;

    private void OnEnable()
    {
        if (polarWindSlider != null)
        {
            // Clearing first stops listeners from stacking when the object is disabled and enabled
            // again.
            polarWindSlider.onValueChanged.RemoveAllListeners();

            polarWindSlider.onValueChanged.AddListener(delegate (float sliderValue)
            {
                this.LoadPolars(Mathf.RoundToInt(sliderValue));
            });
        }
    }

    public void Toggle()
    {
        // toggleOn starts false, so the first call activates the object whatever its current
        // state.
        toggleOn = !toggleOn;

        this.gameObject.SetActive(toggleOn);

        if (toggleOn && polarWindSlider != null)
        {
            // Setting the slider value fires onValueChanged when the value actually changes, which
            // loads the polars for 20 knots.
            polarWindSlider.value = 20f;
        }

        polarUIContainer.gameObject.SetActive(toggleOn);
    }

    public void LoadPolars(int windSpeed)
    {
        // Without a local user's boat setup nothing is drawn, and only the wind speed label
        // updates.
        if (UsersManager.Instance != null &&
            UsersManager.Instance.LocalUser != null &&
            UsersManager.Instance.LocalUser.BoatData != null &&
            UsersManager.Instance.LocalUser.BoatData.Setup != null)
        {
            BoatConfig configBoatTemp = GameplayManager.Instance.LevelConfig.Boat;
            // GetPolar's third argument selects the gennaker; the gennaker curve is drawn with the
            // downwind renderers and the jib curve with the upwind ones.
            gennakerPolar = new Polar(BoatStatesManager.Instance.Simulation.GetPolar
                ( configBoatTemp //boat
                , windSpeed //windForce
                , true //gennaker
                ));
            jibPolar = new Polar(BoatStatesManager.Instance.Simulation.GetPolar
                ( configBoatTemp
                , windSpeed
                , false
                ));
            // Without the VMG singleton the best angles stay at (0, 0) from the constructors, so
            // both best lines are cleared.
            if (VMG.Instance != null)
            {
                gennakerPolar.SetBestVMG
                    ( VMG.Instance.GetBestVmgTwa
                        ( configBoatTemp
                        , windSpeed
                        , WindLegType.Downwind
                        , 1.0f
                        )
                    );
                jibPolar.SetBestVMG
                    ( VMG.Instance.GetBestVmgTwa
                        ( configBoatTemp
                        , windSpeed
                        , WindLegType.Upwind
                        , 1.0f
                        )
                    );
            }

            if (VMGUp != null)
            {
                VMGUp.text = string.Format("Up @ {0}° : {1:0.00} kts", jibPolar.bestVMG.Key, jibPolar.bestVMG.Value);
            }

            if (VMGDown != null)
            {
                VMGDown.text = string.Format("Dn @ {0}° : {1:0.00} kts", gennakerPolar.bestVMG.Key, gennakerPolar.bestVMG.Value);
            }

            maxValue = 30f;

            Refresh(jibPolar, polarUpLineRenderer, polarBestUpLineRenderer, polarUpSymmetryLineRenderer);
            Refresh(gennakerPolar, polarDownLineRenderer, polarBestDownLineRenderer, polarDownSymmetryLineRenderer);
        }

        if (polarWindSpeed != null)
        {
            polarWindSpeed.text = windSpeed.ToString();
        }
    }

    public void Refresh(Polar currentPolar, LineRenderer polarLineRenderer, LineRenderer polarBestRenderer, LineRenderer polarSymmetryLineRenderer = null)
    {
        if (currentPolar.polarPoints != null)
        {
            List<Vector3> positions = new List<Vector3>();
            List<Vector3> invertedHorizontalPositions = new List<Vector3>();

            Vector3 vertical = new Vector3(0, 1, 0);

            polarLineRenderer.positionCount = 0;

            foreach (var kvp in currentPolar.polarPoints)
            {
                // Maps speed linearly onto 0 to maxRadius; Mathf.Lerp clamps its factor, so any
                // speed above maxValue sits at maxRadius.
                normalizedRadius = Mathf.Lerp(0, maxRadius, kvp.Value / maxValue);

                // Rotates the up vector around the z axis by the angle key, so 0 degrees points
                // straight up and angles turn counterclockwise; 90 degrees at radius 10 gives
                // (-10, 0).
                Vector3 newPos = Quaternion.AngleAxis(kvp.Key, Vector3.forward) * vertical * normalizedRadius;
                positions.Add(newPos);

                // The mirror flips only x, drawing the same curve on the other side of the
                // vertical axis.
                invertedHorizontalPositions.Add(new Vector3(-newPos.x, newPos.y));
            }

            polarLineRenderer.positionCount = positions.Count;
            polarLineRenderer.SetPositions(positions.ToArray());

            if (polarSymmetryLineRenderer != null)
            {
                polarSymmetryLineRenderer.positionCount = 0;
                polarSymmetryLineRenderer.positionCount = invertedHorizontalPositions.Count;
                polarSymmetryLineRenderer.SetPositions(invertedHorizontalPositions.ToArray());
            }
        }

        SetBestVMG(currentPolar.bestVMG.Key, polarBestRenderer);
    }

    public void SetBestVMG(int bestVMG, LineRenderer bestVMGLine)
    {
        // An angle key of 0 means no best VMG was set, so the line is emptied.
        if (bestVMG == 0)
        {
            bestVMGLine.positionCount = 0;
            return;
        }
        List<Vector3> positions = new List<Vector3>();

        // The best line always reaches full radius, whatever the speed, running from the origin
        // toward the best angle.
        Vector3 vertical = new Vector3(0, maxRadius, 0);

        Vector3 newPos = Quaternion.AngleAxis(bestVMG, Vector3.forward) * vertical;

        positions.Add(Vector3.zero);
        positions.Add(newPos);

        bestVMGLine.positionCount = positions.Count;
        bestVMGLine.SetPositions(positions.ToArray());
    }
}
