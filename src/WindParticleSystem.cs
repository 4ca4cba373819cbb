/*
 * Keeps a wind particle field and an optional WindZone aligned with the displayed true wind of the
 * main user's boat. It places the field in front of the camera target and shifts it back along the
 * wind. Start disables the object during a running tutorial, waits for UsersManager, and only then
 * sets isInit so Update begins. Emission is stopped once the race passes maxStateVisibility, or
 * maxDuration seconds after start.
 */
using System.Collections;

using UnityEngine;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;

public class WindParticleSystem : MonoBehaviour
{
    [SerializeField]
    private WindZone mainWindZone;

    [SerializeField]
    private ParticleSystem windParticleSystem;

    private ParticleSystem.MainModule windParticleSystemMain;

    [SerializeField]
    private float distanceFromCamera;

    [SerializeField]
    private float distanceAheadFromWind = 20;

    [SerializeField]
    private Vector2 heightRange = new Vector2(0, 1);

    [SerializeField]
    private RaceStateIDs maxStateVisibility = RaceStateIDs.OneMinute;

    [SerializeField]
    private float maxDuration = 20;

    private float startTime;

    /// <summary>
    /// Last applied rounded angle. Rotations and particle settings are rewritten only when it
    /// changes.
    /// </summary>
    private int windAngle;

    private Transform camTransform, mainWindTransform, mainWindZoneTransform;

    private UsersManager usersManager;

    private bool isInit = false;

    private IEnumerator Start()
    {
        if(TutorialManager.Instance != null && TutorialManager.Instance.IsRunning)
        {
            this.gameObject.SetActive(false);
            yield break;
        }

        mainWindTransform = windParticleSystem.GetComponent<Transform>();

        windParticleSystemMain = windParticleSystem.main;

        yield return new WaitUntil(() => Singleton<UsersManager>.Instance != null);

        usersManager = Singleton<UsersManager>.Instance;

        // The lower height limit becomes half the shape's vertical scale, replacing the serialized
        // value; for example, 4 gives 2.
        if (windParticleSystem.shape.scale.y > 0)
        {
            heightRange.x = windParticleSystem.shape.scale.y / 2;
        }

        if (mainWindZone != null)
        {
            mainWindZoneTransform = mainWindZone.GetComponent<Transform>();
        }

        // maxDuration is measured from here, after UsersManager becomes available.
        startTime = Time.time;
        isInit = true;
    }

    private void Update()
    {
        if (!isInit)
        {
            return;
        }

        if (windParticleSystem.isPlaying)
        {
            if(GameplayManager.Instance.RaceState > maxStateVisibility)
            {
                windParticleSystem.Stop();
            }
            else if(Time.time > startTime + maxDuration)
            {
                // We don't want that field wind being displayed for too long
                windParticleSystem.Stop();
            }
        }

        // Without a camera target this frame, the field keeps its last position.
        camTransform = PlayerCameraController.Instance.CurrentCameraTarget;

        if (camTransform == null)
        {
            return;
        }

        Vector3 windFieldTargetPos = camTransform.position + (camTransform.forward * distanceFromCamera);

        var user = usersManager.MainUser;

        if (user != null && user.BoatData != null && user.BoatData.DisplayedState != null)
        {
            BoatState displayedBoatState = user.BoatData.DisplayedState;
            if (mainWindZone != null)
            {
                float visualScaling = 1.0f;

                if(user.BoatData.Setup != null)
                {
                    visualScaling = user.BoatData.Setup.General.VisualScaling;
                }

                // Zone strength is the true wind speed in knots times Constants.KnotsMs and the
                // boat setup's visual scaling, which is 1 when there is no setup.
                mainWindZone.windMain = displayedBoatState.Wind.TwsKnots * Constants.KnotsMs * visualScaling;

                // Wrapped and rounded. For example, a TWD of 350.4 becomes 530.4, repeated to
                // 170.4, and rounded to 170.
                int newWindAngle = Mathf.RoundToInt(Mathf.Repeat(displayedBoatState.Wind.TwdDegrees + 180, 360));

                if (newWindAngle != windAngle)
                {
                    var newRotation = Quaternion.Euler(0, newWindAngle, 0);

                    mainWindZoneTransform.rotation = newRotation;
                    mainWindTransform.rotation = newRotation;

                    if (windParticleSystem.isPlaying)
                    {
                        // Particle start rotation in radians, turned back by 180, so angle 170
                        // gives 350 degrees. Start speed uses knots directly, unlike the zone.
                        windParticleSystemMain.startRotationZ = Mathf.Deg2Rad * Mathf.Repeat(newWindAngle + 180, 360);
                        windParticleSystemMain.startSpeedMultiplier = displayedBoatState.Wind.TwsKnots;
                    }

                    windAngle = newWindAngle;
                }

                // Moves the target back against the field's forward, which faces TwdDegrees + 180,
                // by distanceAheadFromWind.
                windFieldTargetPos -= (mainWindTransform.forward * distanceAheadFromWind);

                // Clamps the height into heightRange. Without a displayed boat state or a
                // WindZone, both the shift and this clamp are skipped and the field sits straight
                // ahead of the camera target.
                if (windFieldTargetPos.y < heightRange.x)
                {
                    windFieldTargetPos.y = heightRange.x;
                }
                else if (windFieldTargetPos.y > heightRange.y)
                {
                    windFieldTargetPos.y = heightRange.y;
                }
            }
        }

        mainWindTransform.position = windFieldTargetPos;
    }
}
