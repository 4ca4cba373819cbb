/*
 * Cross-fades a button's label between a regular group and an upgrade group, picking the running
 * group when its container is active and the ready group otherwise. m_mode follows whether any
 * upgrade container is active. With none, the regular label fades in and then stays. With one,
 * Update loops through Showing, Idle for m_idleTimeS and Hiding, switching between regular and
 * upgrade after each hide. Each fade changes alpha by m_fadeSpeed per second, so the default 10
 * takes about 0.1 s.
 */
using UnityEngine;

public class MarinaMainUpgradeButtonLabels : MonoBehaviour
{
    // Show state
    [System.Flags]
    public enum ShowState : byte
    {
        Regular = 2,
        Upgrade = 4,
        /// <summary>
        /// Both equals 6, the union of the two flags, and is used only as m_mode for the
        /// alternating state.
        /// </summary>
        Both = Regular | Upgrade
    }
    private ShowState m_showState = ShowState.Upgrade;

    // Anim State
    public enum AnimState
    {
        Showing,
        Idle,
        Hiding
    }
    /// <summary>
    /// Starts at Showing, the first member.
    /// </summary>
    private AnimState m_animState;

    [SerializeField]
    GameObject m_nextUpgradeRunningContainer;

    [SerializeField]
    GameObject m_nextUpgradeReadyContainer;

    [SerializeField]
    CanvasGroup m_regularCanvasGroup;

    [SerializeField]
    CanvasGroup m_upgradeRunningCanvasGroup;

    [SerializeField]
    CanvasGroup m_upgradeReadyCanvasGroup;

    [SerializeField]
    float m_fadeSpeed = 10;

    [SerializeField]
    float m_idleTimeS = 3;

    float m_idleRemainingTimeS;

    ShowState m_mode = ShowState.Regular;

    void Update()
    {
        // Upgrade labels count as present when either container's own active flag is set,
        // regardless of its parents.
        bool hasObjects = m_nextUpgradeReadyContainer.activeSelf || m_nextUpgradeRunningContainer.activeSelf;
        // If regular is perdominant
        if (m_mode == ShowState.Regular && hasObjects)
        {
            m_animState = AnimState.Showing;
            m_showState = ShowState.Upgrade;
            m_mode = ShowState.Both;
        }
        else if (m_mode == ShowState.Both && !hasObjects)
        {
            m_animState = AnimState.Showing;
            m_showState = ShowState.Regular;
            m_mode = ShowState.Regular;
        }
        // Need to animate
        else if (m_animState == AnimState.Showing)
        {
            if (m_showState == ShowState.Regular)
            {
                // Upgrade groups drop to zero at once while regular fades in, so only one label is
                // visible at a time.
                m_upgradeReadyCanvasGroup.alpha = 0;
                m_upgradeRunningCanvasGroup.alpha = 0;

                // Clamp01 lets alpha land exactly on 1, which the equality check below relies on
                // to enter Idle.
                m_regularCanvasGroup.alpha = Mathf.Clamp01(m_regularCanvasGroup.alpha + Time.deltaTime * m_fadeSpeed);

                if (m_regularCanvasGroup.alpha == 1)
                {
                    m_animState = AnimState.Idle;
                    m_idleRemainingTimeS = m_idleTimeS;
                }
            }
            else if (m_showState == ShowState.Upgrade)
            {
                m_regularCanvasGroup.alpha = 0;
                CanvasGroup activeGroup, inactiveGroup;
                // Running takes precedence when both containers are active.
                if (m_nextUpgradeRunningContainer.activeSelf)
                {
                    inactiveGroup = m_upgradeReadyCanvasGroup;
                    activeGroup = m_upgradeRunningCanvasGroup;
                }
                else
                {
                    inactiveGroup = m_upgradeRunningCanvasGroup;
                    activeGroup = m_upgradeReadyCanvasGroup;
                }
                inactiveGroup.alpha = 0;
                activeGroup.alpha = Mathf.Clamp01(activeGroup.alpha + Time.deltaTime * m_fadeSpeed);
                if (activeGroup.alpha == 1)
                {
                    m_animState = AnimState.Idle;
                    m_idleRemainingTimeS = m_idleTimeS;
                }
            }
        }
        // Animation idle
        else if (m_animState == AnimState.Idle)
        {
            // In regular mode the idle branch returns before the timer, so the regular label stays
            // up without cycling.
            if (m_mode == ShowState.Regular)
            {
                m_regularCanvasGroup.alpha = 1;
                m_upgradeReadyCanvasGroup.alpha = 0;
                m_upgradeRunningCanvasGroup.alpha = 0;
                return;
            }
            else if (m_showState == ShowState.Upgrade)
            {
                CanvasGroup activeGroup, inactiveGroup;
                if (m_nextUpgradeRunningContainer.activeSelf)
                {
                    inactiveGroup = m_upgradeReadyCanvasGroup;
                    activeGroup = m_upgradeRunningCanvasGroup;
                }
                else
                {
                    inactiveGroup = m_upgradeRunningCanvasGroup;
                    activeGroup = m_upgradeReadyCanvasGroup;
                }

                // If in between
                if (inactiveGroup.alpha > 0 || activeGroup.alpha < 1)
                {
                    m_animState = AnimState.Showing;
                    m_showState = ShowState.Upgrade;
                    return;
                }

                activeGroup.alpha = 1;
                inactiveGroup.alpha = 0;
                m_regularCanvasGroup.alpha = 0;
            }
            else if (m_showState == ShowState.Regular)
            {
                m_regularCanvasGroup.alpha = 1;
                m_upgradeReadyCanvasGroup.alpha = 0;
                m_upgradeRunningCanvasGroup.alpha = 0;
            }

            // The timer counts down only while alternating; at zero the current label starts
            // fading out.
            if ((m_idleRemainingTimeS -= Time.deltaTime) <= 0)
            {
                m_animState = AnimState.Hiding;
            }
        }
        else if(m_animState == AnimState.Hiding)
        {
            // Regular to upgrade
            if (m_showState == ShowState.Regular)
            {
                m_upgradeReadyCanvasGroup.alpha = 0;
                m_upgradeRunningCanvasGroup.alpha = 0;

                m_regularCanvasGroup.alpha = Mathf.Clamp01(m_regularCanvasGroup.alpha - Time.deltaTime * m_fadeSpeed);

                // Once regular has faded out, the upgrade label fades in next.
                if (m_regularCanvasGroup.alpha == 0)
                {
                    m_animState = AnimState.Showing;
                    m_showState = ShowState.Upgrade;
                }
            }
            else if (m_showState == ShowState.Upgrade)
            {
                m_regularCanvasGroup.alpha = 0;
                CanvasGroup activeGroup, inactiveGroup;
                if (m_nextUpgradeRunningContainer.activeSelf)
                {
                    inactiveGroup = m_upgradeReadyCanvasGroup;
                    activeGroup = m_upgradeRunningCanvasGroup;
                }
                else
                {
                    inactiveGroup = m_upgradeRunningCanvasGroup;
                    activeGroup = m_upgradeReadyCanvasGroup;
                }
                inactiveGroup.alpha = 0;
                activeGroup.alpha = Mathf.Clamp01(activeGroup.alpha - Time.deltaTime * m_fadeSpeed);

                // After the upgrade label fades out, regular shows next, completing the cycle.
                if (activeGroup.alpha == 0)
                {
                    m_animState = AnimState.Showing;
                    m_showState = ShowState.Regular;
                }
            }
        }
    }
}
