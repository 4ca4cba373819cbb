/*
 * Rotates a small windsock image to the wind direction sampled at one fixed point on the course
 * and shows arrows for the latest and the upcoming wind shift. Start hides all arrows, turns the
 * object off unless the improved 2D view helper is present, then schedules UpdateSock every
 * windAngleUpdate seconds. Each call samples the wind now and one interval ahead, turns the
 * differences into arrow states, and applies an exaggerated rotation.
 */
using UnityEngine;
using Newtonsoft.Json;
using AlvaRen.Common.Protocol;
using AlvaRen.Common;

public class MiniWindsockAnimation : MonoBehaviour
{
    private Vector2? WindSockPosition
    {
        get
        {
            // A zero position means not computed yet; until the level config loads the property
            // returns null and UpdateSock skips its pass.
            if (_windSockPosition == Vector2.zero)
            {
                if (Singleton<GameplayManager>.Instance.LevelConfigLoaded)
                {
                    // Scales each axis of the course size by the matching fraction, so a 1000 by
                    // 800 course with the default (0.5, 0.75) samples at (500, 600).
                    _windSockPosition = unityCoordPercentage * Singleton<GameplayManager>.Instance.LevelConfig.Course.Size;
                }
                else
                {
                    return null;
                }
            }

            return _windSockPosition;
        }
    }


    [SerializeField] private Vector2 unityCoordPercentage = new Vector2(0.5f, 0.75f);
    [SerializeField] private float windAngleUpdate = 1.0f;
    [SerializeField] private float windShiftValue = 0.0f;
    [SerializeField] private float nextWindShiftValue = 0.0f;
    [SerializeField] private float shiftDelta = 0.500f;
    [SerializeField] private float windAngleAmplifier = 0.5f;

    [SerializeField] private GameObject windShiftArrowLeft;
    [SerializeField] private GameObject windShiftArrowRight;
    [SerializeField] private GameObject futureWindShiftArrowLeft;
    [SerializeField] private GameObject futureWindShiftArrowRight;

    [SerializeField] private float windAngle;

    [SerializeField] private float currentTime;

    [SerializeField] private float futureTime;

    private RectTransform rectTransform;

    private Vector2 _windSockPosition;

    void Start()
    {


        windShiftArrowLeft.SetActive(false);
        windShiftArrowRight.SetActive(false);
        futureWindShiftArrowLeft.SetActive(false);
        futureWindShiftArrowRight.SetActive(false);

        if (!Singleton<NavigationHelpManager>.Instance.HasNavHelper(NavHelpType.IMPROVED_2D_VIEW))
        {
            gameObject.SetActive(false);
            return;
        }

        rectTransform = transform.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            enabled = false;
            return;
        }

        // The sampling interval and the look-ahead of the upcoming-shift arrows share this value,
        // read once when scheduling.
        InvokeRepeating("UpdateSock", 0, windAngleUpdate);
    }

    void UpdateSock()
    {
        if (WindSockPosition == null)
        {
            return;
        }

        if (Singleton<WindManager>.Instance != null && Singleton<WindManager>.Instance.Wind != null)
        {

            currentTime = Singleton<WindManager>.Instance.RoomTime;
            futureTime = currentTime + windAngleUpdate;
            WindData windData = Singleton<WindManager>.Instance.Wind.Run(WindSockPosition.Value, Mathf.Max(0, currentTime));
            // DeltaAngle gives the signed shortest turn, so a change from 350 to 10 degrees is
            // +20, not -340.
            this.windShiftValue = Mathf.DeltaAngle(this.windAngle, windData.Direction);
            this.windAngle = windData.Direction;
            windData = Singleton<WindManager>.Instance.Wind.Run(WindSockPosition.Value, Mathf.Max(0, futureTime));
            // The upcoming shift is measured from the current angle to the angle one interval
            // ahead.
            this.nextWindShiftValue = Mathf.DeltaAngle(this.windAngle, windData.Direction);
        }

        // Shifts within plus or minus shiftDelta degrees light no arrow; positive shifts light the
        // left arrow and negative ones the right.
        windShiftArrowLeft.SetActive(windShiftValue > shiftDelta);
        windShiftArrowRight.SetActive(windShiftValue < -shiftDelta);

        futureWindShiftArrowLeft.SetActive(nextWindShiftValue > shiftDelta);
        futureWindShiftArrowRight.SetActive(nextWindShiftValue < -shiftDelta);

        // Angles strictly between 0 and 180 are pushed further from 0 and the rest are pulled
        // down: with an amplifier of 0.5, 90 becomes 135 and 270 becomes 225.
        float amplifiedWindAngle = windAngle > 0 && windAngle < 180 ? windAngle * (1 + windAngleAmplifier) : windAngle - (360 - windAngle) * windAngleAmplifier;
        // Negated because a positive z rotation turns the image counter-clockwise.
        rectTransform.rotation = Quaternion.Euler(0, 0, -amplifiedWindAngle);
    }

    void OnDestroy()
    {
        CancelInvoke("UpdateSock");
    }
}
