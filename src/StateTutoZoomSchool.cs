/*
 * Tutorial step with no panel that asks the player to zoom. Starting at once creates three
 * start-line colliders, shows the zoom tip, prompts the DOWN key and subscribes to the camera's
 * OnZoom. Either a zoom or reaching any collider zone marks success, whichever happens first.
 * _Reset destroys the colliders, hides the tip and clears the key display.
 */
using UnityEngine;
using AlvaRen;

public class StateTutoZoomSchool : StateTutoBase
{
    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;

    public StateTutoZoomSchool(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager)
    {
    }

    /// <summary>
    /// No panel is shown; setup and the base start happen in this call.
    /// </summary>
    protected override void _StartScenario()
    {       
        _OnPanelShown();
    }

    void _OnPanelShown()
    {
        // The course size sizes all three colliders.
        float raceSize = m_manager.CurrentGameConfig.Course.Size;
        m_forbiddenCenterCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision centerCollider = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        // All three colliders share a handler that treats contact as success, not failure.
        centerCollider.Setup(StartLineCollision.Side.Center, raceSize, _OnForbiddenZoneReached);

        m_forbiddenLeftCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision leftCollider = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        leftCollider.Setup(StartLineCollision.Side.Left, raceSize, _OnForbiddenZoneReached);

        m_forbiddenRightCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision rightCollider = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        rightCollider.Setup(StartLineCollision.Side.Right, raceSize, _OnForbiddenZoneReached);


        if (TutorialTipZoom.Instance != null)
        {
            TutorialTipZoom.Instance.Show(1.0f);
        }

        if(TutorialKeyDisplayManager.Instance != null)
        {
            TutorialKeyDisplayManager.Instance.OrderPressButton(TutorialKeyDisplayManager.listOfKeyType.DOWN, false);
        }

        PlayerCameraController cameraController = GameObject.FindObjectOfType<PlayerCameraController>();
        if (cameraController != null)
        {
            // The handler stays subscribed after success; the flag check in _OnZoom ignores later
            // zooms.
            cameraController.OnZoom += _OnZoom;
        }

        // The base start runs after the listener is registered.
        base._StartScenario();
    }
    void _OnZoom()
    {
        // The guard keeps success from being set again after either outcome.
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        m_hasSucceeded = true;
    }
    
    void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        m_hasSucceeded = true;
    }

    /// <summary>
    /// Fields are nulled after Destroy so a repeated reset skips them; the key display is cleared
    /// rather than hidden.
    /// </summary>
    protected override void _Reset()
    {
        if (m_forbiddenCenterCollider != null)
        {
            GameObject.Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }

        if (m_forbiddenLeftCollider != null)
        {
            GameObject.Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }

        if (m_forbiddenRightCollider != null)
        {
            GameObject.Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }

        if (TutorialTipZoom.Instance != null)
        {
            TutorialTipZoom.Instance.Hide();
        }

        if (TutorialKeyDisplayManager.Instance != null)
        {
            TutorialKeyDisplayManager.Instance.Clear();
        }

        base._Reset();
    }
}
