/*
 * A sailing-school variant of the camera step that sets up the same three forbidden start-line
 * zones, camera-button highlight and POV-switch listener, but does so immediately, with no panel
 * or arrows. Switching point of view sets success and reaching a zone sets failure; whichever
 * happens first wins, because each handler returns once either flag is set. _EndScenario hides the
 * camera-key tip, and _Reset destroys the zones, hides the highlight and unsubscribes.
 */
using UnityEngine;


public class StateTutoCameraSchool : StateTutoBase
{
    #region Members

    /// <summary>
    /// One collider per side, each instantiated from the same prefab in _OnPanelShown and destroyed
    /// and nulled in _Reset. Because of the null checks, a second reset in a row does nothing.
    /// </summary>
    private GameObject m_forbiddenCenterCollider = null;
    private GameObject m_forbiddenLeftCollider = null;
    private GameObject m_forbiddenRightCollider = null;

    #endregion

    #region StateBaseStruct Members

    public StateTutoCameraSchool(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager)
                : base(stateData, index, legIndex, manager, null, true) { }

    #endregion

    #region StateBaseClass Members

    protected override void _StartScenario()
    {
        _OnPanelShown();
    }
    
    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        // Unity's object-to-bool conversion treats a destroyed instance as false, so the tip is
        // hidden only if it still exists.
        if (TutorialTipCameraKey.Instance)
            TutorialTipCameraKey.Instance.Hide();
        base._EndScenario(shouldForceSceneReload, isQuit);
    }

    private void _OnPanelShown()
    {
        // Every zone receives the same course size from the current game config.
        float courseSize = m_manager.CurrentGameConfig.Course.Size;

        // Setup the forbidden zones
        m_forbiddenCenterCollider = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

        StartLineCollision startLineCollider = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        startLineCollider.Setup(StartLineCollision.Side.Center, courseSize, _OnForbiddenZoneReached);

        m_forbiddenLeftCollider = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

        StartLineCollision startLineColliderLeft = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
        startLineColliderLeft.Setup(StartLineCollision.Side.Left, courseSize, _OnForbiddenZoneReached);

        m_forbiddenRightCollider = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

        StartLineCollision startLineColliderRight = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
        startLineColliderRight.Setup(StartLineCollision.Side.Right, courseSize, _OnForbiddenZoneReached);

        // Setup the window highlights
        TutorialHighlightCameraButton[] highlights = Resources.FindObjectsOfTypeAll<TutorialHighlightCameraButton>();
        // FindObjectsOfTypeAll includes inactive objects, so a hidden highlight is still found;
        // only the first one is shown.
        TutorialHighlightCameraButton highlight = highlights != null && highlights.Length > 0 ? highlights[0] : null;

        if (highlight != null)
        {
            highlight.Show();
        }

        // Setup the behaviours
        var playerCameraController = GameObject.FindObjectOfType<PlayerCameraController>();
        if (playerCameraController != null)
        {
            playerCameraController.OnPOVSwitch += _OnPOVSwitch;
        }

        // Call base
        base._StartScenario();
    }

    private void _OnPOVSwitch()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Success is recorded once; a later forbidden-zone hit is then ignored.
        m_hasSucceeded = true;
    }

    private void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        m_hasFailed = true;
    }

    protected override void _Reset()
    {
        if (m_forbiddenCenterCollider != null)
        {
            Destroy(m_forbiddenCenterCollider);
            m_forbiddenCenterCollider = null;
        }

        if (m_forbiddenLeftCollider != null)
        {
            Destroy(m_forbiddenLeftCollider);
            m_forbiddenLeftCollider = null;
        }

        if (m_forbiddenRightCollider != null)
        {
            Destroy(m_forbiddenRightCollider);
            m_forbiddenRightCollider = null;
        }

        if (TutorialHighlightCameraButton.Instance != null)
        {
            TutorialHighlightCameraButton.Instance.Hide();
        }

        var playerCameraController = GameObject.FindObjectOfType<PlayerCameraController>();
        if (playerCameraController != null)
        {
            // Unsubscribing pairs with the subscription in _OnPanelShown, so restarting does not
            // attach the handler twice.
            playerCameraController.OnPOVSwitch -= _OnPOVSwitch;
        }

        base._Reset();
    }

    #endregion
}
