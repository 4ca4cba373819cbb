/*
 * Rotates the element around z in 45-degree steps, easing each step with a Transitions curve, and
 * wraps to 0 after eight steps. A step advances whenever TimeUtils.UnixTimeSeconds(delay) returns
 * less than its previous value, and that same value is the progress fed to the easing curve.
 */
using UnityEngine;
using Com.Alralin.Networks;
using System;

public class TimerAnim : MonoBehaviour
{
    [SerializeField] private Transitions.Type m_transitionType = Transitions.Type.easeInOutElastic;
    private float currentRot;
    private float targetRot;
    private float rotStep;
    private int rotCpt;
    private float currentTime = 0;
    private float delay = 0.5f;
    private RectTransform rect;

    void OnEnable()
    {
        // Integer division gives 45, so targets run -45, -90, and so on down to -360.
        rotStep = (360 / 8);
        rotCpt = 1;
        currentRot = 0;
        targetRot = -rotStep * rotCpt;

        currentTime = TimeUtils.UnixTimeSeconds(delay);
        rect = GetComponent<RectTransform>();
    }

    void Update()
    {
        if (TimeUtils.UnixTimeSeconds(delay) < currentTime)
        {
            currentRot = targetRot;

            rotCpt++;
            // After the step to -360, which equals 0, currentRot resets to 0 and the target to
            // -45, so the angles never grow.
            if (rotCpt == 9)
            {
                currentRot = 0;
                rotCpt = 1;
            }

            targetRot = -rotStep * rotCpt;
        }

        currentTime = TimeUtils.UnixTimeSeconds(delay);

        if (rect != null)
        {
            // LerpUnclamped lets curves that overshoot, such as elastic ones, swing past the
            // target; this branch sets world rotation, while the other sets local rotation.
            rect.rotation = Quaternion.Euler(0, 0, Mathf.LerpUnclamped(currentRot, targetRot, Transitions.getTransition(m_transitionType, currentTime)));
        }
        else
        {
            transform.localRotation = Quaternion.Euler(0, 0, Mathf.LerpUnclamped(currentRot, targetRot, Transitions.getTransition(m_transitionType, currentTime)));
        }
    }
}
