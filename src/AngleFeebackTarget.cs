/*
 * Shows the boat's angle target as a rounded degree label in a container that pops up for a
 * limited time whenever the target changes. Each frame Update polls the inputs singleton; while
 * auto best VMG is off or auto tacking is on, a new or changed AngleTarget is wrapped into (-180,
 * 180], stored with its raw value, and the labels and Bump animations are restarted. A shown label
 * is hidden once its timer reaches m_targetMinTimeDisplayed if the target is cleared or unchanged,
 * and once it reaches m_targetMaxTimeDisplayed in any case. m_currentAngleTarget set to NaN marks
 * that nothing is shown, and OnEnable resets it and the timer so each enable starts hidden.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Component that display feedback on the Boat state target as a label that floats above the Map
/// </summary>
public class AngleFeebackTarget : MonoBehaviour
{
    [SerializeField]
    private GameObject m_angleTargetContainer = null;

    [SerializeField]
    private TextMeshProUGUI[] m_angleLabels = null;

    [SerializeField]
    private Bump[] m_bumps = null;

    /// <summary>
    /// Seconds the current label has been shown; reset to 0 when a new target is taken and advanced
    /// by Time.deltaTime on every frame the label stays up.
    /// </summary>
    private float m_targetTimeDisplayed = 0f;

    /// <summary>
    /// Once the timer reaches this, the label is hidden even if the target is still set.
    /// </summary>
    [SerializeField]
    private float m_targetMaxTimeDisplayed = 1f;

    /// <summary>
    /// A cleared or repeated target hides the label only after the timer reaches this, so a brief
    /// target stays readable.
    /// </summary>
    [SerializeField]
    private float m_targetMinTimeDisplayed = .5f;

    /// <summary>
    /// Wrapped angle being shown; NaN means no label is active, which is what wasDisplayed tests
    /// each frame.
    /// </summary>
    private float m_currentAngleTarget = float.NaN;

    /// <summary>
    /// Raw target value from which the shown angle was computed.
    /// </summary>
    private float m_rawAngleTarget = float.NaN;

    /// <summary>
    /// Starting hidden with a zero timer makes the first valid target after enabling count as new.
    /// </summary>
    private void OnEnable()
    {
        m_targetTimeDisplayed = 0f;
        m_currentAngleTarget = float.NaN;
        if (m_angleTargetContainer.activeSelf)
        {
            m_angleTargetContainer.SetActive(false);
        }
    }

    private void Update()
    {
        _RefreshTapFeedback();
    }
    
    /// <summary>
    /// Refreshes the Feedback
    /// </summary>
    private void _RefreshTapFeedback()
    {
        //Check if prerequisites are available
        if (Singleton<GameplayManager>.Instance == null || Singleton<InputsManager>.Instance == null || Singleton<InputsManager>.Instance.BoatAction == null)
        {
            // Clearing the state here makes the first target seen after the singletons return
            // count as new.
            if (m_angleTargetContainer.activeSelf)
            {
                m_angleTargetContainer.SetActive(false);
            }
            m_currentAngleTarget = float.NaN;
            m_targetTimeDisplayed = 0f;
            return;
        }

        //Used to avoid exceptions
        int angleLabelCount = m_angleLabels != null ? m_angleLabels.Length : 0;
        int bumpCount = m_bumps != null ? m_bumps.Length : 0;

        TextMeshProUGUI label = null; // We reuse as /Iterator

        // Outside this condition the shown angle is dropped and the code falls through to blank
        // the labels and hide the container.
        if (!Singleton<InputsManager>.Instance.IsAutoBestVMGOn || Singleton<InputsManager>.Instance.IsAutoTacking)
        {
            Bump bump = null; // We reuse as /Iterator

            //The Label is currently displayed. Was it before?
            bool wasDisplayed = !float.IsNaN(m_currentAngleTarget);

            //And will it be displayed using this set of variable?
            bool willBeDisplayed = wasDisplayed;

            //iDoWeBump
            bool doBump = false;

            // Target cleared: an active label is kept until the minimum time has passed and then
            // dropped; if nothing was shown only the timer is reset.
            if (float.IsNaN(Singleton<InputsManager>.Instance.BoatAction.AngleTarget))
            {
                if (wasDisplayed)
                {
                    if (m_targetTimeDisplayed >= m_targetMinTimeDisplayed)
                    {
                        willBeDisplayed = false;
                        m_currentAngleTarget = float.NaN;
                    }
                }
                else
                {
                    m_targetTimeDisplayed = 0f;
                    willBeDisplayed = false;
                }
            }
            else if (wasDisplayed && m_rawAngleTarget == Singleton<InputsManager>.Instance.BoatAction.AngleTarget)
            {
                // Same raw target as the one already shown: nothing new, so after the minimum time
                // the label is hidden while m_currentAngleTarget keeps its value.
                if (m_targetTimeDisplayed >= m_targetMinTimeDisplayed)
                {
                    willBeDisplayed = false;
                }
            }
            else
            {
                // Null when the users manager, local user or boat data is absent.
                AlvaRen.Common.BoatState boatshipDisplayedState = Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null && Singleton<UsersManager>.Instance.LocalUser.BoatData != null ? Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState : null;

                // A heading target needs the wind direction to become a relative angle, so without
                // a displayed state nothing is shown.
                if (Singleton<InputsManager>.Instance.BoatAction.IsAngleTargetHeading && boatshipDisplayedState == null)
                {
                    m_targetTimeDisplayed = 0f;
                    willBeDisplayed = false;
                }
                else
                {
                    // Heading targets become an angle off the wind: TWD 270 with heading 45 gives
                    // 225, which the wrap below turns into -135.
                    m_currentAngleTarget = Singleton<InputsManager>.Instance.BoatAction.IsAngleTargetHeading
                            ? boatshipDisplayedState.Wind.TwdDegrees - Singleton<InputsManager>.Instance.BoatAction.AngleTarget
                            : Singleton<InputsManager>.Instance.BoatAction.AngleTarget;

                    // One step each way wraps into (-180, 180]; this holds for inputs in (-540,
                    // 540].
                    if (m_currentAngleTarget > 180f)
                    {
                        m_currentAngleTarget -= 360f;
                    }

                    if (m_currentAngleTarget <= -180f)
                    {
                        m_currentAngleTarget += 360f;
                    }

                    // The raw input is kept for the next frame's comparison, because the shown
                    // angle of a heading target also depends on the wind.
                    m_rawAngleTarget = Singleton<InputsManager>.Instance.BoatAction.AngleTarget;
                    m_targetTimeDisplayed = 0f;
                    // Bumps start only on the frame a new target is taken.
                    doBump = true;
                }
            }

            if (willBeDisplayed)
            {
                if (doBump)
                {
                    for (int i = 0; i < bumpCount; ++i)
                    {
                        if ((bump = m_bumps[i]) != null)
                        {
                            // Enabling a disabled Bump component runs its OnEnable, which restarts
                            // its scale animation.
                            bump.enabled = true;
                        }
                    }
                }

                m_targetTimeDisplayed += Time.deltaTime;

                // Past the maximum time the frame falls through to the blanking code below.
                if (m_targetTimeDisplayed < m_targetMaxTimeDisplayed)
                {
                    // A value of -134.6 rounds to -135 and shows as "-135°".
                    string str = string.Format("{0}°", Mathf.RoundToInt(m_currentAngleTarget));
                    for (int i = 0; i < angleLabelCount; ++i)
                    {
                        if ((label = m_angleLabels[i]) != null)
                        {
                            label.text = str;
                        }
                    }

                    if (!m_angleTargetContainer.activeSelf)
                    {
                        m_angleTargetContainer.SetActive(true);
                    }
                    // Returning here skips the blanking and hiding below.
                    return;
                }
            }
        }
        else
        {
            // Auto best VMG without auto tacking shows no target.
            m_currentAngleTarget = float.NaN;
        }

        //Reset displayed labels
        for (int i = 0; i < angleLabelCount; ++i)
        {
            if ((label = m_angleLabels[i]) != null)
            {
                label.text = string.Empty;
            }
        }

        if (m_angleTargetContainer.activeSelf)
        {
            m_angleTargetContainer.SetActive(false);
        }
    }
}
