/*
 * Spins the transform continuously by a per-axis speed in degrees per second. It can be paused and
 * can restore its starting rotation on disable.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_speed;

    [SerializeField]
    private bool m_shouldResetOnDisable = true;

    private bool m_isPaused;

    private Vector3 m_startLocalEulerAngles = Vector3.zero;

    private void Awake()
    {
        // The start rotation is captured once, so the reset always returns to the rotation at
        // load, not the one at the last enable.
        m_startLocalEulerAngles = transform.localEulerAngles;
    }

    private void OnDisable()
    {
        if (m_shouldResetOnDisable) {
            transform.localEulerAngles = m_startLocalEulerAngles;
        }
    }

    private void Update()
    {
        if (m_isPaused) {
            return;
        }

        var euler = transform.localEulerAngles;
        // The step is scaled by frame time, so a Y speed of 90 at 0.02 s per frame adds 1.8
        // degrees.
        euler += m_speed * Time.deltaTime;
        transform.localEulerAngles = euler;
    }

    public void Pause() {
        m_isPaused = true;
    }

    public void Unpause() {
        m_isPaused = false;
    }
}
