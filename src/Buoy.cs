/*
 * Drives a race mark's visuals: the buoy and scum meshes, a dashed zone circle drawn with GL
 * through LineRendererManager's OnRenderLines3D event, spinning arrows that follow the rounding
 * side, minimap icons, and laylines projected as radar strips. OnEnable subscribes to the render
 * event and builds the layline objects. ActivateZone starts a two-second RefreshDistance poll that
 * sorts the main user's boat into a distance band. Each Update spins the 2D arrows, reapplies 3D
 * arrow visibility when the band changes, and refreshes the laylines from the displayed boat
 * state's wind, throttled by windUpdateDelay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using AlvaRen.Common;
using AlvaRen.Common.Config;
using AlvaRen.Common.Network;

[SelectionBase]
public class Buoy : MonoBehaviour
{
    /// <summary>
    /// Starts true and changes only through SetArrowsRotationDirection.
    /// </summary>
    public bool IsPortRounding { get { return isPortRounding; } }
    public bool AreLaylinesActive { get { return laylinesAreActive; } }
    /// <summary>
    /// False when no arrows transform is assigned.
    /// </summary>
    public bool AreArrowsActive { get { return arrows != null && arrows.gameObject.activeSelf; } }
    /// <summary>
    /// Committee marks are kept visible by ActivateBuoyAsset and are the only marks whose active
    /// minimap icon can show while the tutorial runs.
    /// </summary>
    public bool IsComity = false;
    /// <summary>
    /// A start mark that is not a committee mark uses the non-rotating minimap icon in
    /// ActivateMinimapIcon.
    /// </summary>
    public bool IsStart = false;
    public float Radius { get { return radius; } set { radius = value; } }
    public float CircleRadius
    {
        get
        {
            // Reports 0 while the zone circle is hidden or unassigned, so RefreshLaylines then
            // passes a zero diameter to the layline.
            if (darkCircle && darkCircle.activeSelf)
            {
                return circleRadius;
            }
            return 0;
        }
        set
        {
            circleRadius = value;
            // The setter dereferences darkCircle without a check, so it must be assigned first;
            // the scale is the diameter, so radius 5 gives 10 x 10.
            darkCircle.transform.localScale = new Vector3(circleRadius * 2f, circleRadius * 2f, 1f);

            // Rebuilt on every set; this is the only place circlePoints is filled, and
            // RenderCircleAndLayLines reads it in pairs.
            circlePoints = new List<Vector2>();
            Vector2 cpos0 = new Vector2(0, 0);
            Vector2 cpos1 = new Vector2(0, 0);
            for (int circleStep = 0; circleStep < circleStepsNum; circleStep++)
            {
                // Only odd steps emit a dash, so 64 steps give 32 dashes (64 points) covering half
                // the circumference; step 1 runs from 2π/64 ≈ 0.098 rad to 2·2π/64 ≈ 0.196 rad,
                // and step 2 is a gap.
                if (circleStep % 2 == 0)
                {
                    continue;
                }

                float angle = (((circleStep + 0)/(float)circleStepsNum) * Mathf.PI) * 2.0f;
                float angle1 = (((circleStep + 1) / (float)circleStepsNum) * Mathf.PI) * 2.0f;
                // Points are local XY offsets; the renderer maps y onto world Z around the buoy.
                cpos0.x = (Mathf.Cos(angle)) * circleRadius;
                cpos0.y = (Mathf.Sin(angle)) * circleRadius;
                circlePoints.Add(cpos0);

                cpos1.x = (Mathf.Cos(angle1)) * circleRadius;
                cpos1.y = (Mathf.Sin(angle1)) * circleRadius;
                circlePoints.Add(cpos1);
            }
        }
    }

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so a disabled buoy stops drawing its circle.
        LineRendererManager.Instance.OnRenderLines3D += RenderCircleAndLayLines;

        if (arrows != null)
        {
            ArrowsTransform = arrows.transform;
        }

        // Default laylines exist even without a level config, so ActivateLayLines can reset them
        // and RefreshLaylines can query their visibility.
        buoyLayline = new LayLine();
        boatLayline = new LayLine();

        if (GameplayManager.Instance != null && GameplayManager.Instance.LevelConfig != null && GameplayManager.Instance.LevelConfig.Boat != null)
        {
            // Rescale with no argument reads this same config, so it is only called inside this
            // check.
            Rescale();

            BoatConfig bconfig = GameplayManager.Instance.LevelConfig.Boat;

            // -1 matches no band, so the next Refresh3DDisplay reapplies arrow visibility.
            previousDistanceRange = -1;
            boatLayline = new LayLine(bconfig, boatLaylineA, boatLaylineB, Color.gray, LaylineStyle.Dashed, true, windSmoothRotationSpeed);
        }
    }

    /// <summary>
    /// A null scaling falls back to the boat config's VisualScaling and then needs
    /// GameplayManager's level config to exist; the one uniform factor goes to the buoy mesh, the
    /// scum mesh and the 3D container, each only when assigned.
    /// </summary>
    public void Rescale(float? scaling = null)
    {
        if (scaling == null)
        {
            BoatConfig bconfig = GameplayManager.Instance.LevelConfig.Boat;
            scaling = bconfig.General.VisualScaling;
        }

        Vector3 scale = Vector3.one * scaling.Value;

        if (m_bouyMeshRenderer != null)
        {
            m_bouyMeshRenderer.transform.localScale = scale;
        }

        if (m_scumMeshRenderer != null)
        {
            m_scumMeshRenderer.transform.localScale = scale;
        }

        if (container3D != null)
        {
            container3D.localScale = scale;
        }
    }

    private void OnDisable()
    {
        LineRendererManager.Instance.OnRenderLines3D -= RenderCircleAndLayLines;

        // Stops the two-second distance polling that ActivateZone may have started.
        CancelInvoke("RefreshDistance");
    }

    private void Awake()
    {
        // buoyBody is not serialized and nothing else assigns it, so it is always this object's
        // transform; it must be set here before OnEnable and the render callback read it.
        if (buoyBody == null)
        {
            buoyBody = transform;
        }
    }

    /// <summary>
    /// Picks one of three icon layouts: tutorial, non-committee start mark, or any other mark,
    /// where the active and inactive icons are swapped by the flag.
    /// </summary>
    public void ActivateMinimapIcon(bool active)
    {
        // ignore all the following, the radar will only contain comity marks during training
        if (TutorialManager.Instance.IsRunning)
        {
            if (minimapIconInactiveNoRotation != null)
            {
                minimapIconInactiveNoRotation.gameObject.SetActive(true);
                minimapIconInactiveNoRotation.GetComponent<MiniMapCameraObject>().enabled = false;
            }

            if (minimapIconActive != null)
            {
                minimapIconActive.gameObject.SetActive(IsComity && active);
            }

            if (minimapIconInactive)
            {
                minimapIconInactive.gameObject.SetActive(false);
            }
        }
        else if (IsStart && !IsComity)
        {
            if (minimapIconInactiveNoRotation != null)
            {
                // On start marks the non-rotating icon takes the place of the active icon, which
                // stays hidden.
                minimapIconInactiveNoRotation.gameObject.SetActive(active);
            }

            if (minimapIconActive != null)
            {
                minimapIconActive.gameObject.SetActive(false);
            }

            if (minimapIconInactive)
            {
                minimapIconInactive.gameObject.SetActive(!active);
            }
        }
        else
        {
            if (minimapIconInactiveNoRotation != null)
            {
                minimapIconInactiveNoRotation.gameObject.SetActive(false);
            }

            if (minimapIconActive != null)
            {
                minimapIconActive.gameObject.SetActive(active);
            }

            if (minimapIconInactive)
            {
                minimapIconInactive.gameObject.SetActive(!active);
            }
        }
    }

    /// <summary>
    /// Either fades the meshes or toggles the body; e.g. active false with shouldOnlySetAlpha true
    /// sets alpha 0.2 and keeps the body shown, while with shouldOnlySetAlpha false it restores
    /// alpha 1 and hides the body.
    /// </summary>
    public void ActivateBuoyAsset(bool active, bool shouldOnlySetAlpha = false, float alphaOnDeactivated = 0.2f)
    {
        // ignore 'selected' or 'active' for committee buoys
        if (IsComity && !active)
        {
            active = true;
        }

        // If the Renderer Component of the bouy/scum not defined : we can not set alpha
        if (m_bouyMeshRenderer == null)
        {
            // Alpha mode needs the buoy renderer; without it the call falls back to toggling the
            // body.
            shouldOnlySetAlpha = false;
        }

        if (shouldOnlySetAlpha)
        {
            _SetAlpha(active ? 1 : alphaOnDeactivated);
            if (buoyBody)
            {
                buoyBody.gameObject.SetActive(true);
            }
        }
        else
        {
            _SetAlpha(1);
            if (buoyBody)
            {
                // buoyBody is this object's transform, so hiding it also disables this component
                // and triggers OnDisable.
                buoyBody.gameObject.SetActive(active);
            }
        }
    }

    public void ActivateZone(bool active)
    {
        if (darkCircle)
        {
            darkCircle.SetActive(active);
        }

        if (active)
        {
            // Runs at once and then every 2 s; the band it computes is only read by
            // Refresh3DDisplay on the next Update.
            InvokeRepeating("RefreshDistance", 0, 2.0f);
        }
        else
        {
            CancelInvoke("RefreshDistance");
        }
    }

    private void RefreshDistance()
    {
        // Stays 0 when no main boat exists; Refresh3DDisplay has no case for 0, so arrow
        // visibility keeps its last value.
        currentDistanceRange = 0;

        if (UsersManager.Instance != null && UsersManager.Instance.MainUser != null
            && UsersManager.Instance.MainUser.BoatData != null
            && UsersManager.Instance.MainUser.BoatData.BoatObject != null)
        {
            Vector3 boatPos = UsersManager.Instance.MainUser.BoatData.BoatObject.transform.position;
            // The boat is projected to y 0 but the buoy position is used as is, so the distance
            // includes the buoy's height.
            float boatDist = Vector3.Distance(buoyBody.position, new Vector3(boatPos.x, 0, boatPos.z));

            // With the default fields, under 75 gives band 1, over 200 gives band 3, and anything
            // from 75 to 200 gives band 2; e.g. 120 gives 2.
            currentDistanceRange = 2;
            if (boatDist < shortRangeDistance)
            {
                currentDistanceRange = 1;
            }
            else if (boatDist > midRangeDistance)
            {
                currentDistanceRange = 3;
            }
        }
    }

    public void ActivateArrows(bool active)
    {
        if (arrows)
        {
            arrows.gameObject.SetActive(active);
        }
    }

    public void ActivateLayLines(bool active, bool inverted)
    {
        // Laylines are always forced off while the tutorial runs.
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning)
        {
            active = false;
        }

        laylinesAreActive = active;

        // reset laylines
        if (!laylinesAreActive)
        {
            // Both laylines are reset only when switching off.
            boatLayline.Reset();
            buoyLayline.Reset();
        }

        // -1 forces the arrow visibility to be re-applied on the next frame whenever laylines are
        // turned on or off.
        previousDistanceRange = -1;

        if (boatLaylineA)
        {
            boatLaylineA.gameObject.SetActive(laylinesAreActive);
        }

        if (boatLaylineB)
        {
            boatLaylineB.gameObject.SetActive(laylinesAreActive);
        }
    }

    public void ActivateOffscreenMarker(bool active)
    {
        if (offscreenMarker)
        {
            offscreenMarker.enabled = active;
        }
    }

    void Update()
    {
        if (arrows != null && arrows.gameObject.activeSelf)
        {
            // Port rounding spins with a positive angle and starboard with a negative one; at the
            // default 10 degrees per second a full turn takes 36 s.
            int direction = isPortRounding ? 1 : -1;
            arrows.Rotate(0, 0, direction * arrowsRotationSpeed * Time.deltaTime);
        }

        // Arrow visibility is applied before the laylines refresh, and both run every frame.
        Refresh3DDisplay();
        RefreshLaylines();
    }

    private void Refresh3DDisplay()
    {
        // Runs only when the band changes, so the Animator or GameObject is not touched every
        // frame.
        if (currentDistanceRange != previousDistanceRange)
        {
            // Only the mid band 2 shows arrows; too close (1) or too far (3) hides them, and band
            // 0 leaves the previous value.
            switch (currentDistanceRange)
            {
                case 1:
                    arrowsVisible = false;
                    break;
                case 2:
                    arrowsVisible = true;
                    break;
                case 3:
                    arrowsVisible = false;
                    break;
                default:
                    break;
            }

            if (!laylinesAreActive)
            {
                arrowsVisible = false;
            }

            if (arrows3D)
            {
                // An active Animator gets the IsVisible bool so it can play its transition;
                // otherwise the object is switched directly.
                if (arrowsAnimator && arrowsAnimator.isActiveAndEnabled)
                {
                    arrowsAnimator.SetBool("IsVisible", arrowsVisible);
                }
                else
                {
                    arrows3D.gameObject.SetActive(arrowsVisible);
                }
            }

            previousDistanceRange = currentDistanceRange;
        }
    }

    public void SetArrowsRotationDirection(bool portRounding)
    {
        // Mirrors only when the side actually changes, so repeated calls with the same value don't
        // flip the arrows back; ArrowsTransform is cached in OnEnable, so before that only the 3D
        // arrows are mirrored.
        bool doMirror = (isPortRounding != portRounding);
        if (doMirror)
        {
            if (ArrowsTransform)
            {
                ArrowsTransform.localScale = new Vector3(-ArrowsTransform.localScale.x, ArrowsTransform.localScale.y, ArrowsTransform.localScale.z);
            }
            if (arrows3D)
            {
                arrows3D.transform.localScale = new Vector3(-arrows3D.transform.localScale.x, arrows3D.transform.localScale.y, arrows3D.transform.localScale.z);
            }
        }

        if (arrows3D)
        {
            arrows3D.SetColor(portRounding);
        }

        isPortRounding = portRounding;
    }

    private void RenderCircleAndLayLines()
    {
        // SetLimitedDisplayForMission sets this flag to suppress the circle drawing.
        if(_isHiddenInTutorial)
        {
            return;
        }

        // render circle
        if (darkCircle && darkCircle.activeSelf)
        {
            // Invoked from LineRendererManager's OnRenderLines3D; vertices are emitted in pairs,
            // one pair per dash.
            GL.Color(Color.white);

            Vector3 cpos0 = new Vector3(0, linesPosY, 0);
            Vector3 cpos1 = new Vector3(0, linesPosY, 0);

            // Local points are offset around the buoy in the XZ plane at height linesPosY; e.g.
            // point (3, 4) around a buoy at (10, y, 20) becomes (13, linesPosY, 24).
            Vector3 center = buoyBody.position;

            if (circlePoints != null)
            {
                // Steps by 2 and reads i + 1, which relies on the setter always adding points in
                // pairs.
                for (int i = 0; i < circlePoints.Count; i += 2)
                {
                    cpos0.x = center.x + circlePoints[i].x;
                    cpos0.z = center.z + circlePoints[i].y;

                    cpos1.x = center.x + circlePoints[i + 1].x;
                    cpos1.z = center.z + circlePoints[i + 1].y;

                    GL.Vertex(cpos0);
                    GL.Vertex(cpos1);
                }
            }
        }
    }

    private void RefreshLaylines()
    {
        User localUser = UsersManager.Instance.MainUser;

        // In spectator mode the laylines follow the current leader, or the first user when there
        // is no leader.
        if (NetworkManager.IsSpectatorMode)
        {
            if (RankingManager.Instance != null && RankingManager.Instance.CurrentLeader != null)
            {
                localUser = RankingManager.Instance.CurrentLeader;
            }
            else if (UsersManager.Instance.Users.Count > 0)
            {
                localUser = UsersManager.Instance.Users[0];
            }
        }

        // The radar layline objects are created once from the prefab and parented without keeping
        // their world position.
        if (m_radarLaylineA == null)
        {
            m_radarLaylineA = Instantiate<GameObject>(m_laylinePrefab);
            m_radarLaylineA.name = "RadarLaylineA";
            m_radarLaylineA.transform.SetParent(transform, false);
        }

        if (m_radarLaylineB == null)
        {
            m_radarLaylineB = Instantiate<GameObject>(m_laylinePrefab);
            m_radarLaylineB.name = "RadarLaylineB";
            m_radarLaylineB.transform.SetParent(transform, false);
        }

        bool aBoatLayDisplayed = false;
        var now = Time.realtimeSinceStartup;

        if (laylinesAreActive && localUser != null && localUser.BoatData != null)
        {
            // tws and twd
            WindLegType wtype = GameplayManager.Instance.GetLegType(localUser.LegIndex);
            // Length comes from the previous leg index, and NavigationHelpManager turns it into a
            // layline length; 30 is used when that manager is absent.
            var legLen = GameplayManager.Instance.GetLegLength(localUser.LegIndex - 1);
            legLen = NavigationHelpManager.Instance != null
                ? NavigationHelpManager.Instance.GetLaylineLength(legLen)
                : 30;

            BoatState myCurrState = localUser.BoatData.DisplayedState;

            // Wind is pushed into the layline at most once per windUpdateDelay of real time;
            // nextWindUpdateTime starts at 0, so the first check passes at once.
            if (WindManager.Instance != null && WindManager.Instance.Wind != null && now > nextWindUpdateTime)
            {
                nextWindUpdateTime = now + windUpdateDelay;

                if (myCurrState != null)
                {
                    // The layline gets the wind without wind shadow and the circle diameter, which
                    // is 0 while the zone is hidden.
                    boatLayline.Set(myCurrState.WindWithoutWindShadow.TwdDegrees, myCurrState.WindWithoutWindShadow.TwsKnots, wtype, legLen, CircleRadius * 2f, Color.white);
                }
            }

            aBoatLayDisplayed = DisplayLaylines(boatLayline, true);
        }

        // deactivate
        if (!aBoatLayDisplayed && m_radarLaylineA.activeInHierarchy)
        {
            m_radarLaylineA.SetActive(false);
            m_radarLaylineB.SetActive(false);
        }
    }

    private bool DisplayLaylines(LayLine layLine, bool showLinesInRadar = false)
    {
        // Returns whether the radar strips were shown.
        if (!layLine.isVisible)
        {
            return false;
        }

        layLine.UpdateRotation();

        if (showLinesInRadar)
        {
            // Despite its name, boatPos is the buoy position; each strip runs back from it along
            // the reverse of its layline transform's forward direction.
            var boatPos = buoyBody.position;
            // Leg length is truncated to an int, e.g. 30.7 becomes 30.
            int legLen = (int)layLine.legLength;
            var lineAPos = boatPos - layLine.layLineA.forward * legLen;
            var lineBPos = boatPos - layLine.layLineB.forward * legLen;

            _ShowRadarLayLine(m_radarLaylineA, boatPos, lineAPos);
            _ShowRadarLayLine(m_radarLaylineB, boatPos, lineBPos);

            return true;
        }

        return false;
    }

    private void _ShowRadarLayLine(GameObject radarLayLine, Vector3 p1, Vector3 p2)
    {
        if (radarLayLine == null)
        {
            return;
        }

        // p1 = boat position (wind 0 degree)
        // p2 = lay line position when intersect with 0 degree wind

        Vector3 shiftedP1 = p1 + (p2 - p1) * 0.15f;

        if (!radarLayLine.activeInHierarchy)
        {
            radarLayLine.SetActive(true);
        }

        // LayLine transform
        Transform laylineTransform = radarLayLine.transform;
        // X scale is the segment length and the fixed Y scale of 3 is its width; the texture later
        // tiles once per 25 units, so 85 units repeat 3.4 times.
        laylineTransform.localScale = new Vector3(Vector3.Distance(shiftedP1, p2), 3.0f, 1.0f);

        // position before rotation
        Vector3 radarLayLineRotation = (shiftedP1 + (p2 - shiftedP1) * 0.5f);
        // Centered on the segment's midpoint (57.5 in the example) and lowered to y -3.
        radarLayLineRotation.y = -3.0f;
        laylineTransform.position = radarLayLineRotation;

        // rotation
        laylineTransform.LookAt(p2);
        // Keeps only the yaw from LookAt and sets the other two axes to 90 so the quad lies flat
        // along the line.
        laylineTransform.eulerAngles = new Vector3(90, laylineTransform.eulerAngles.y, 90);

        // texture scale
        radarLayLine.GetComponent<MeshRenderer>().material.SetTextureScale("_MainTex", new Vector2(laylineTransform.localScale.x / 25.0f, 1.0f));
    }

    public void SetLimitedDisplayForMission(bool isLimited)
    {
        // Needs arrows and darkCircle to carry Renderers; only the renderers are disabled, so the
        // objects and the distance polling keep running.
        this.arrows.GetComponent<Renderer>().enabled = !isLimited;
        this.darkCircle.GetComponent<Renderer>().enabled = !isLimited;

        _isHiddenInTutorial = isLimited;
    }

    // Set alpha of the materials since we deactivate the buoy asset only to hide it and keep it usable
    private void _SetAlpha(float alpha)
    {
        // Each renderer uses _Transparency when its material has it, otherwise the alpha of
        // _Color; reading material gives that renderer its own material instance.
        if (m_bouyMeshRenderer != null)
        {
            if (m_bouyMeshRenderer.material.HasProperty("_Transparency"))
            {
                m_bouyMeshRenderer.material.SetFloat("_Transparency", alpha);
            }
            else if (m_bouyMeshRenderer.material.HasProperty("_Color"))
            {
                Color col = m_bouyMeshRenderer.material.color;
                col.a = alpha;
                m_bouyMeshRenderer.material.color = col;
            }
        }
        if (m_scumMeshRenderer != null)
        {
            if (m_scumMeshRenderer.material.HasProperty("_Transparency"))
            {
                m_scumMeshRenderer.material.SetFloat("_Transparency", alpha);
            }
            else if (m_scumMeshRenderer.material.HasProperty("_Color"))
            {
                Color col = m_scumMeshRenderer.material.color;
                col.a = alpha;
                m_scumMeshRenderer.material.color = col;
            }
        }
    }

#region Variables

    [SerializeField]
    private GameObject darkCircle;
    [SerializeField]
    private OffscreenTarget offscreenMarker;

    [Header("Minimap UI")]
    [SerializeField]
    private GameObject minimapIconActive;
    [SerializeField]
    private GameObject minimapIconInactive;
    [SerializeField]
    private GameObject minimapIconInactiveNoRotation;
    [SerializeField]
    private Transform arrows;

    private Transform buoyBody;
    [SerializeField]
    private MeshRenderer m_bouyMeshRenderer; // if != null, Alpha material will be used to display the buoy
    [SerializeField]
    private MeshRenderer m_scumMeshRenderer; // if != null, Alpha material will be used to display the scum

    [Header("UI 3D")]
    [SerializeField]
    private Transform container3D = null;
    [SerializeField]
    private TutorialBuoysArrows arrows3D = null;
    [SerializeField]
    private Animator arrowsAnimator = null;

    /// <summary>
    /// Distance bands: 1 near, 2 mid, 3 far, 0 without a boat; previous holds the last applied
    /// band, or -1 to force the next one to be applied.
    /// </summary>
    private int previousDistanceRange;
    private int currentDistanceRange;
    private bool arrowsVisible;


    [SerializeField]
    private float radius = 1.0f;
    [SerializeField]
    private float linesPosY = 1.0f;
    [SerializeField]
    private float arrowsRotationSpeed = 10;
    [SerializeField]
    private float midRangeDistance = 200;
    [SerializeField]
    private float shortRangeDistance = 75;
    private bool isPortRounding = true;

    [Header("LAYLINES")]

    [SerializeField]
    private Transform boatLaylineA = null;
    [SerializeField]
    private Transform boatLaylineB = null;
    [SerializeField]
    private GameObject m_laylinePrefab = null;
    private GameObject m_radarLaylineA = null; // radar display only
    private GameObject m_radarLaylineB = null; // radar display only
    private bool laylinesAreActive = false;

    [Header("WIND")]
    [SerializeField]
    private float windUpdateDelay = 2.5f; // this will be the delay (in seconds) between wind updates
    private float nextWindUpdateTime; // real time since start
    [SerializeField]
    private float windSmoothRotationSpeed = 1.0f;

    private bool _isHiddenInTutorial = false;

    private const int circleStepsNum = 64;
    private List<Vector2> circlePoints;

    /// <summary>
    /// Written only by the CircleRadius setter, which also rebuilds circlePoints.
    /// </summary>
    private float circleRadius;
    /// <summary>
    /// Cached from arrows in OnEnable and stays null when no arrows are assigned.
    /// </summary>
    private Transform ArrowsTransform;

    /// <summary>
    /// buoyLayline is only created and reset, while boatLayline drives the displays.
    /// </summary>
    private LayLine buoyLayline;
    private LayLine boatLayline;

#endregion
}
