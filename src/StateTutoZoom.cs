/*
 * Tutorial step that asks the player to zoom the camera. Start places direction arrows at the
 * first leg's start positions, oriented from a temporary start-line collider, then shows a panel.
 * The panel callback creates three start-line colliders, shows the zoom tip and subscribes to the
 * camera's OnZoom. The step succeeds on the first zoom or on reaching any collider zone; reaching
 * a zone also removes the arrows. _EndScenario removes the arrows, and _Reset destroys the
 * colliders, hides the tip and clears the arrows.
 */
using UnityEngine;
using System.Collections.Generic;
using AlvaRen;

public class StateTutoZoom : StateTutoBase
{
    GameObject m_forbiddenCenterCollider;
    GameObject m_forbiddenLeftCollider;
    GameObject m_forbiddenRightCollider;

    /// <summary>
    /// Holds the arrows created in _StartScenario; _RemoveArrows empties it.
    /// </summary>
    List<GameObject> m_arrows = new List<GameObject>();

    public StateTutoZoom(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) : base(stateData, index, legIndex, manager)
    {
    }
    
    protected override void _StartScenario()
    {
        // This collider is only a local, destroyed once the arrows are placed. It supplies the
        // rotation for the start arrows.
        GameObject arrow = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision collider = arrow.GetComponent<StartLineCollision>();
        // Setting it up on the center side with the course size gives the rotation read below.
        collider.Setup(StartLineCollision.Side.Center, m_manager.CurrentGameConfig.Course.Size, _OnForbiddenZoneReached);

        List<Vector3> startPositions = GameplayManager.Instance.GetLegStartPositions(0);
        // A null list yields zero arrows, so none are placed.
        int length = startPositions != null ? startPositions.Count : 0;
        for (int i = 0; i < length; i++)
        {
            arrow = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartArrow")) as GameObject;
            if(arrow != null)
            {
                arrow.transform.position = startPositions[i];
                // Each arrow uses the negated Y rotation of the collider.
                arrow.transform.eulerAngles = new Vector3(0, -collider.RotationY, 0);

                m_arrows.Add(arrow);
            }
        }
        // The first instance is reached through collider because arrow was reassigned in the loop.
        GameObject.Destroy(collider.gameObject);

        // With no panel, _OnPanelShown runs at once and the start delay is not applied.
        if (TutorialPanel.Instance != null)
        {
            string key = "tutorial_zoom_panel_mobile";
            string defaultValue = "Tu peux utiliser <b>deux doigts</b> pour zoomer/dézoomer";
            TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get(key, defaultValue: defaultValue), _OnPanelShown, m_startDelayS);
        }
        else
        {
            _OnPanelShown();
        }
    }

    void _OnPanelShown()
    {
        float raceSize = m_manager.CurrentGameConfig.Course.Size;
        m_forbiddenCenterCollider = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider")) as GameObject;
        StartLineCollision centerCollider = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
        // All three colliders call _OnForbiddenZoneReached, which in this step counts as success.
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

        PlayerCameraController cameraController = GameObject.FindObjectOfType<PlayerCameraController>();
        if (cameraController != null)
        {
            // Subscribed here; _OnZoom unsubscribes itself on the first accepted zoom.
            cameraController.OnZoom += _OnZoom;
        }

        base._StartScenario();
    }
    void _OnZoom()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Looks up the controller again instead of keeping the reference from _OnPanelShown.
        PlayerCameraController cameraController = GameObject.FindObjectOfType<PlayerCameraController>();
        if (cameraController != null)
        {
            cameraController.OnZoom -= _OnZoom;
        }

        m_hasSucceeded = true;
    }

    void _RemoveArrows()
    {
        // Copes with a null list and with entries that are already destroyed.
        int length = m_arrows != null ? m_arrows.Count : 0;
        for (int i = 0; i < length; i++)
        {
            GameObject arrow = m_arrows[i];
            if(arrow != null)
            {
                GameObject.Destroy(arrow);
            }
        }
        if(m_arrows != null)
        {
            m_arrows.Clear();
        }
    }

    void _OnForbiddenZoneReached()
    {
        if (m_hasSucceeded || m_hasFailed)
        {
            return;
        }

        // Only zone contact removes the arrows at success; a zoom success leaves them until
        // _EndScenario or _Reset.
        _RemoveArrows();

        m_hasSucceeded = true;
    }

  
    /// <summary>
    /// The arrows are cleared before the base end runs.
    /// </summary>
    protected override void _EndScenario(bool shouldForceSceneReload = false, bool isQuit = false)
    {
        _RemoveArrows();

        base._EndScenario(shouldForceSceneReload, isQuit);
    }
        /// <summary>
        /// Each collider field is nulled after Destroy, so repeated resets skip it.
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

        _RemoveArrows();

        base._Reset();
    }
}
