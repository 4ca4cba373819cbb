/*
 * Moves a laser marker to the end of the leg the shown user is sailing, or to the next leg's end
 * once the boat is close, easing along a transition curve while its width pulses. It is shown only
 * from Warning through OneMinute and fades out through FadeOutToDeactivate when there is no
 * target. Start, a coroutine, removes the laser during the tutorial, forces the render queue, and
 * waits for the managers and a leg 0 start position before Update does anything. Side picks which
 * of a leg's two end points it tracks.
 */
using System.Collections;
using UnityEngine;
using AlvaRen.Common.Protocol;

public class BuoyLaser : MonoBehaviour
{
    /// <summary>
    /// PortSideOrCenter tracks the first end point; Starboard tracks the second and is hidden when
    /// a leg ends in a single point.
    /// </summary>
    [System.Serializable]
    public enum Side
    {
        PortSideOrCenter,
        Starboard
    }

    [Header("References")]
    [SerializeField]
    private GameObject m_laserContainer = null;
    [SerializeField]
    private IntroductionCamera m_introductionCamera = null;
    [SerializeField]
    private Side m_side = Side.PortSideOrCenter;
    [SerializeField]
    private Transitions.Type m_moveTransition = Transitions.Type.smoothStep;

    private LineRenderer m_lineRenderer = null;
    private FadeOutToDeactivate m_fadeOut = null;

    private float m_currAdvRatio = 0f;
    private Transform m_transform = null;
    private bool m_isInit = false;

    [Header("Behavior")]
    [SerializeField]
    private float m_minDistToBoat = 10f;

    [Header("Rendering")]
    [SerializeField]
    private int m_forcedRenderQueue = 3001;
    [SerializeField]
    private float m_baseWidth = 5f;

    [Header("Displacement")]
    [SerializeField]
    private float m_moveSpeed = 20f;

    [Header("Oscillations")]
    [SerializeField]
    [Range(1, 100)]
    private int m_numOscillationsOnMove = 4;
    [SerializeField]
    [Range(1, 5)]
    private float m_oscillationWidthMultiplier = 1.5f;

    /// <summary>
    /// Leg index and position the current move started from; a change of leg index restarts the
    /// move from m_prevPosition.
    /// </summary>
    private int m_prevIndex = -2;
    private Vector3 m_prevPosition = Vector3.zero;

    private IEnumerator Start()
    {
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning)
        {
            Destroy(gameObject);
            yield break;
        }

        m_isInit = false;

        m_transform = transform;
        m_lineRenderer = m_laserContainer.GetComponent<LineRenderer>();
        m_fadeOut = m_laserContainer.GetComponent<FadeOutToDeactivate>();

        FadeInOnEnable fadeInComp = m_laserContainer.GetComponent<FadeInOnEnable>();
        Material[] allMats = fadeInComp.TargetMaterials;
        int numMaterials = allMats != null ? allMats.Length : 0;
        for (int i = 0; i < numMaterials; i++)
        {
            Material mat = allMats[i];
            if (mat == null)
            {
                continue;
            }
            // Puts the fade materials into the render queue set here, 3001 by default.
            mat.renderQueue = m_forcedRenderQueue;
        }

        // Stays hidden until the race state allows it; Update shows it again.
        m_laserContainer.SetActive(false);

        yield return new WaitUntil(() => GameplayManager.Instance != null && UsersManager.Instance != null);

        // Waits until leg 0 has a start position, then parks the laser there; Update returns early
        // until m_isInit is true.
        yield return new WaitUntil(() => GameplayManager.Instance.GetLegAverageStartPosition(0) != null);

        m_transform.position = GameplayManager.Instance.GetLegAverageStartPosition(0).Value;
        m_isInit = true;
    }

    private void Update()
    {
        // Init
        if (!m_isInit)
        {
            return;
        }

        if (GameplayManager.Instance == null)
        {
            return;
        }

        // Get target position
        User user = UsersManager.Instance.LocalUser;
        // Falls back to the ranking leader when there is no local user.
        if (user == null && RankingManager.Instance != null)
        {
            user = RankingManager.Instance.CurrentLeader;
        }
        if (user == null || user.BoatData?.BoatObject == null)
        {
            // A missing target fades the laser out instead of hiding it, and only when no fade is
            // already running.
            if (m_laserContainer.activeSelf && !m_fadeOut.IsDeactivating)
            {
                m_fadeOut.Deactivate();
            }
            return;
        }
        int legIndex = user.LegIndex;

        // Check distance to boat
        Vector3? averageLegEnd = _GetAverageTargetPosition(legIndex);
        if (averageLegEnd == null)
        {
            if (m_laserContainer.activeSelf && !m_fadeOut.IsDeactivating)
            {
                m_fadeOut.Deactivate();
            }
            return;
        }

        // Once the boat is within m_minDistToBoat (10 by default) of the leg end's midpoint, the
        // laser moves on to the following leg's end.
        if (Vector3.Distance(user.BoatData.BoatObject.transform.position, averageLegEnd.Value) < m_minDistToBoat)
        {
            legIndex++;
        }

        // we are interested by the end of the next leg
        bool shouldBeDeactivated, isDeactived;
        // The outs are received crosswise: isDeactived gets the race-state hide flag and
        // shouldBeDeactivated gets whether the container is currently inactive.
        Vector3? targetPos = _GetTargetPosition(legIndex, out isDeactived, out shouldBeDeactivated);
        if (targetPos == null)
        {
            if (m_laserContainer.activeSelf && !m_fadeOut.IsDeactivating)
            {
                m_fadeOut.Deactivate();
            }
            return;
        }

        Vector3 target = targetPos.Value;

        // During the introduction the laser snaps to the target at base width and is hidden if
        // visible, and the move state is reset so movement starts fresh afterwards.
        if (m_introductionCamera.IsIntroductionRunning)
        {
            if (!shouldBeDeactivated)
            {
                m_laserContainer.SetActive(false);
            }
            m_prevIndex = legIndex;
            m_prevPosition = m_transform.position;
            m_currAdvRatio = 0;
            m_transform.position = target;
            m_lineRenderer.widthMultiplier = 1f;
            return;
        }

        // restart move if changing leg index
        if (m_prevIndex != legIndex)
        {
            m_prevIndex = legIndex;
            m_prevPosition = m_transform.position;
            m_currAdvRatio = 0;
        }

        // handle disapearing
        if (isDeactived)
        {
            if (!m_fadeOut.IsDeactivating)
            {
                m_fadeOut.Deactivate();
            }

            // update target only if position changed
            if (shouldBeDeactivated)
            {
                m_transform.position = target;
                m_lineRenderer.widthMultiplier = 1f;
                return;
            }
        }

        // update positions
        if (Vector3.Distance(m_transform.position, target) < 0.001f)
        {
            m_transform.position = target;
            m_currAdvRatio = 1;
        }
        else
        {
            // m_currAdvRatio grows by deltaTime × m_moveSpeed and only its clamped copy feeds the
            // curve; at speed 20 and 60 fps it passes 1 within three frames, after which the
            // distance check pins it to 1.
            m_transform.position = Vector3.Lerp(m_prevPosition, target, Transitions.getTransition(m_moveTransition, Mathf.Clamp01(m_currAdvRatio += Time.deltaTime * m_moveSpeed)));
        }
        // update line with
        float oscillation = (1 + Mathf.Abs(Mathf.Sin(Mathf.PI * m_currAdvRatio * m_numOscillationsOnMove)) * (m_oscillationWidthMultiplier - 1)) * m_baseWidth;
        // Width pulses through m_numOscillationsOnMove half-waves per move; with the defaults,
        // ratio 0.125 gives sin(π/2) = 1 and a width of (1 + 0.5) × 5 = 7.5, returning to 5 at
        // ratio 1.
        m_lineRenderer.widthMultiplier = oscillation;

        // handle appearing
        if (shouldBeDeactivated == true && isDeactived == false)
        {
            // Shows the container when it is inactive and the race state no longer asks to hide
            // it.
            m_laserContainer.SetActive(true);
        }
    }

    /// <summary>
    /// Midpoint of the first two end points, or the single point; null when the leg has no end
    /// positions.
    /// </summary>
    private Vector3? _GetAverageTargetPosition(int legIndex)
    {
        var points = GameplayManager.Instance.GetLegEndPositions(legIndex);
        if (points == null)
        {
            return null;
        }

        if (points.Count > 1)
        {
            return Vector3.Lerp(points[0], points[1], 0.5f);
        }
        else
        {
            return points[0];
        }
    }

    private Vector3? _GetTargetPosition(int legIndex, out bool shoudldDeactivate, out bool isDeactived)
    {
        isDeactived = !m_laserContainer.activeSelf;

        Vector3 target;
        var points = GameplayManager.Instance.GetLegEndPositions(legIndex);
        if (points == null)
        {
            shoudldDeactivate = true;
            return null;
        }

        // set target position
        if (points.Count == 1)
        {
            if (m_side == Side.Starboard)
            {
                shoudldDeactivate = true;
                return points[0];
            }
            else
            {
                target = points[0];
            }
        }
        else
        {
            // With two points the side picks one; the hide flag is then true outside Warning
            // through OneMinute, comparing RaceStateIDs by their order.
            target = m_side == Side.Starboard ? points[1] : points[0];
        }

        // check should deactivate
        shoudldDeactivate = GameplayManager.Instance.RaceState < RaceStateIDs.Warning || GameplayManager.Instance.RaceState > RaceStateIDs.OneMinute;

        return target;
    }
}
