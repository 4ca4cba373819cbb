/*
 * Each frame, turns this object about its Z axis to show the wind at the local user's boat, offset
 * by the main camera's yaw. It waits until the user, the boat data and a MainCamera-tagged object
 * exist.
 */
using UnityEngine;

public class PlayerWind : MonoBehaviour
{
    Transform m_mainCameraTransform;

    private void Update()
    {
        if(Singleton<UsersManager>.Instance.LocalUser == null || Singleton<UsersManager>.Instance.LocalUser.BoatData == null)
        {
            return;
        }

        if(m_mainCameraTransform == null)
        {
            var mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
            if(mainCamera == null)
            {
                return;
            }

            m_mainCameraTransform = mainCamera.transform;
        }

        Vector3D pos = Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Advance.Position;

        // Negative times are clamped to zero before sampling the wind at the boat's displayed
        // position.
        AlvaRen.Common.WindData wind = Singleton<WindManager>.Instance.Wind.Run(pos, Mathf.Max(0.0f, Time.timeSinceLevelLoad));

        // Adding the camera yaw keeps the indicator matched to the view as the camera turns. Slerp
        // factor deltaTime×4 at 60 fps is about 0.067, so each frame covers roughly 7% of the
        // remaining angle.
        transform.rotation = Quaternion.SlerpUnclamped(transform.rotation, Quaternion.Euler(new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, OBRARENSimulationProjection.ToUnityWindDirectionDegrees(wind.Direction) + m_mainCameraTransform.rotation.eulerAngles.y)), Time.deltaTime * 4.0f);
    }
}
