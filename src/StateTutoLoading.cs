/*
 * A loading state of the tutorial state machine that moves from one tutorial step to the next.
 * Begin gets a StateTutoBase.Args with the target step index. It then either finishes the
 * tutorial, reuses the gameplay scene when the previous and next steps share a config file, or
 * loads the step's config, applies any override course and boat, and reloads the gameplay scene.
 * Once the scene and its level config are ready, it adds the local boat at the start pose and
 * changes to the state named in the step's data. Finishing notifies TutorialManager and loads the
 * tutorial loading scene, from which it goes to the race editor or the lobby.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using AlvaRen.Common.Config;
using AlvaRen.Common.Geography;
using System;
using AlvaRen.Common.Advance;
using AlvaRen.Common.State;
using AlvaRen.Common.Race;

public class StateTutoLoading : State
{
    /// <summary>
    /// Course values that, when given, overwrite the loaded config's course in _OnGetConfig. Size
    /// defaults to 0 unless set.
    /// </summary>
    public class OverrideRaceCourse
    {
        public int Size;
        public float BeaconPositionRandomnessRadiusMeters = 4f;
        public float BoatLengthToStartLineLengthCoefficient = 1.25f;

        public List<CourseConfig.Beacon> Beacons = new List<CourseConfig.Beacon>();
        public List<CourseConfig.Mark> Marks = new List<CourseConfig.Mark>();
        public List<CourseConfig.Leg> Legs = new List<CourseConfig.Leg>();
    }

    /// <summary>
    /// Start pose that takes precedence over the step data in _OnCourseConfig; its default heading
    /// of 30 matches the fallback used there.
    /// </summary>
    public class OverrideBoatStart
    {
        public float Heading = 30f;
        public Vector2 Position = Vector2.zero;
    }

    /// <summary>
    /// Delay before the next state starts, kept in a field so that _OnGameplayInit can retry with
    /// the same value.
    /// </summary>
    private float m_currentDelayS = 0f;
    /// <summary>
    /// Starts at -2, so the first Begin with any non-negative index counts as a change of step.
    /// </summary>
    private int m_currentIndex = -2;
    private TutorialManager.StateData m_nextStateData;

    private OverrideRaceCourse m_overrideRaceCourse;
    private GSBoatConfig m_overrideBoatConfig;
    private OverrideBoatStart m_overrideBoatStart;

    public StateTutoLoading(string name,
        OverrideRaceCourse overrideRaceCourse = null,
        GSBoatConfig overrideBoatConfig = null,
        OverrideBoatStart overrideBoatStart = null) : base(name)
    {
        m_overrideRaceCourse = overrideRaceCourse;
        m_overrideBoatConfig = overrideBoatConfig;
        m_overrideBoatStart = overrideBoatStart;
    }

    public override void Begin(object arg = null)
    {
        int prevIndex = m_currentIndex;
        var args = (StateTutoBase.Args)arg;
        m_currentIndex = args.Index;

        var prevData = TutorialManager.Instance.GetData(prevIndex);
        var newData = TutorialManager.Instance.GetData(m_currentIndex);

        // On a forced quit, isForcedQuit is true only when the target step exists.
        if (args.ShouldForceQuit)
        {
            _OnDone(newData.HasValue);
            return;
        }

        // No data for the target index means the tutorial has run past its last step.
        if (!newData.HasValue)
        {
            _OnDone(false);
            return;
        }

        m_nextStateData = newData.Value;

        // Reuse is only considered when the step changed and a config is already loaded.
        // Re-entering the same index falls through and reloads the config.
        if (prevIndex != m_currentIndex && TutorialManager.Instance.CurrentGameConfig != null)
        {
            bool sceneReload = false;
            if (prevData.HasValue)
            {
                // True only when both steps name the same non-empty config file: for example, prev
                // "X" and next "X" reuse the scene, while an empty prev name always reloads.
                sceneReload = (string.IsNullOrEmpty(prevData.Value.StreamingAssetsGameConfigFileName) == false
                    && prevData.Value.StreamingAssetsGameConfigFileName == m_nextStateData.StreamingAssetsGameConfigFileName);
            }

            if (GameManager.Instance.SceneController.CurrentScene == "Gameplay" && sceneReload)
            {
                // With reuse, a forced scene load still reloads Gameplay without reloading the
                // config; otherwise the next state starts at once.
                if (args.ShouldForceSceneLoad)
                {
                    GameManager.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
                    GameManager.Instance.SceneController.LoadGameplayScene(true);
                }
                else
                {
                    _GoToNextScenario();
                }
                return;
            }
        }

        // The config is cleared before loading, so a later Begin doesn't see the old config as
        // loaded if this load fails.
        TutorialManager.Instance.CurrentGameConfig = null;
        TutorialManager.Instance.LoadGameConfig(m_nextStateData.StreamingAssetsGameConfigFileName, _OnGetConfig);
    }

    private void _OnGetConfig(bool success)
    {
        if (!success)
        {
            Debug.LogError("[StateTutoLoading] Could not load game config properly for tutorial state #"
                + (m_currentIndex + 1) + ", going to next state");
            // Skips the failed step by re-entering this state with the next index. The log numbers
            // steps from one, so index 2 is reported as #3.
            this.FSM.ChangeState("StateTutoLoading", new StateTutoBase.Args(m_currentIndex + 1, true, false), true);
            return;
        }

        if (m_overrideRaceCourse != null)
        {
            // An override course replaces the loaded beacons, marks, legs, size, start line
            // coefficient and beacon randomness; the other course settings stay from the file.
            TutorialManager.Instance.CurrentGameConfig.Course.Beacons = m_overrideRaceCourse.Beacons;
            TutorialManager.Instance.CurrentGameConfig.Course.Marks = m_overrideRaceCourse.Marks;
            TutorialManager.Instance.CurrentGameConfig.Course.Legs = m_overrideRaceCourse.Legs;
            TutorialManager.Instance.CurrentGameConfig.Course.Size = m_overrideRaceCourse.Size;
            TutorialManager.Instance.CurrentGameConfig.Course.BoatLengthToStartLineLengthCoefficient = m_overrideRaceCourse.BoatLengthToStartLineLengthCoefficient;
            TutorialManager.Instance.CurrentGameConfig.Course.BeaconPositionRandomnessRadiusMeters = m_overrideRaceCourse.BeaconPositionRandomnessRadiusMeters;
        }

        if (m_overrideBoatConfig != null)
        {
            // The override boat config is converted through FromGSResponse and replaces the loaded
            // boat settings.
            TutorialManager.Instance.CurrentGameConfig.Boat = GSBoatConfig.FromGSResponse(m_overrideBoatConfig);
        }

        // The handler removes itself in _OnGameplaySceneLoaded, so each load triggers it once.
        GameManager.Instance.SceneController.OnGameplaySceneLoaded += _OnGameplaySceneLoaded;
        GameManager.Instance.SceneController.LoadGameplayScene(true);
    }

    private void _OnGameplaySceneLoaded()
    {
        GameManager.Instance.SceneController.OnGameplaySceneLoaded -= _OnGameplaySceneLoaded;

        var prev = FSM.PrevState as StateTutoBase;
        // The leg index comes from the previous state when it is a tutorial step, and is -1
        // otherwise.
        GameplayManager.Instance.VerifyBuoysStates(prev != null ? prev.LegIndex : -1, false, false, true);

        // The level config may already be loaded, in which case the course step runs directly
        // instead of waiting for the event.
        if (!GameplayManager.Instance.LevelConfigLoaded)
        {
            GameplayManager.Instance.OnLevelConfigChanged += _OnCourseConfig;
        }
        else
        {
            _OnCourseConfig();
        }
    }

    private void _OnCourseConfig()
    {
        // Unsubscribing is harmless when the direct call path was taken.
        GameplayManager.Instance.OnLevelConfigChanged -= _OnCourseConfig;
        var data = TutorialManager.Instance.GetData(m_currentIndex);

        AlvaRen.Common.BoatState boatState = new AlvaRen.Common.BoatState();
        Vector2 startPos;

        // Start pose priority: override first, then step data, then heading 30 at the origin.
        if (m_overrideBoatStart != null)
        {
            startPos = m_overrideBoatStart.Position;
            boatState.Rotation.HeadingDegrees = m_overrideBoatStart.Heading;
        }
        else
        {
            boatState.Rotation.HeadingDegrees = data.HasValue ? data.Value.StartHeading : 30;
            startPos = data.HasValue ? data.Value.StartPosition : Vector2.zero;
        }

        // The 2D start position maps to world axes with x and y swapped: a startPos of (5, 12)
        // becomes (12, 0, 5).
        boatState.Advance.Position = new Vector3D(new Vector3(startPos.y, 0f, startPos.x));

        // Adds the local player as user 0 with a translated name, falling back to "Votre bateau".
        UsersManager.Instance.AddUser(
            0,
            boatState,
            TranslationManager.Instance.Get("tutorial_player_name", string.Empty, "Votre bateau"),
            1000,
            TutorialManager.Instance.CurrentGameConfig.Boat,
            true,
            null
            );

        boatState.Advance.Position += new Vector3D(Vector3.right * 10f);

        // The boat object may not exist yet, so colouring is deferred to a polling call.
        TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);

        // A 3 s delay after placing the boat, stored so that a deferred start through
        // _OnGameplayInit uses the same value.
        _GoToNextScenario(m_currentDelayS = 3f);
    }

    private void _GoToNextScenario()
    {
        // The scene-reuse path places no new boat, so the next state starts with no delay.
        _GoToNextScenario(m_currentDelayS = 0f);
    }

    private void _GoToNextScenario(float startDelayS)
    {
        // If gameplay is not initialised yet, this waits for OnInit and retries with the stored
        // delay.
        if (!GameplayManager.Instance.IsInit)
        {
            GameplayManager.Instance.OnInit += _OnGameplayInit;
            return;
        }

        GameManager.Instance.SceneController.FadeOut();

        // The step data is checked again, since it is read anew at this point; if it is missing,
        // the tutorial finishes instead of changing state.
        if (!TutorialManager.Instance.GetData(m_currentIndex).HasValue)
        {
            _OnDone(false);
        }
        else
        {
            FSM.ChangeState(m_nextStateData.Name, startDelayS);
        }
    }

    private void _OnGameplayInit()
    {
        GameplayManager.Instance.OnInit -= _OnGameplayInit;
        _GoToNextScenario(m_currentDelayS);
    }

    private void _OnDone(bool isForcedQuit = false)
    {
        // GameplayManager may be absent, for example when finishing before any gameplay scene
        // loaded.
        if (GameplayManager.Instance != null)
        {
            GameplayManager.Instance.DeactivateAllBuoys();
        }

        var prev = FSM.PrevState as StateTutoBase;
        // The last argument tells TutorialManager whether the previous tutorial step was started
        // from the launch tutorial.
        TutorialManager.Instance.OnDone(true, isForcedQuit, prev != null && prev.IsFromLaunchTutorial);

        // The scene-loaded handler removes itself, so each finish routes once.
        GameManager.Instance.SceneController.OnTutorialLoadingLoaded += _OnTutorialLoadingSceneLoaded;
        GameManager.Instance.SceneController.LoadTutorialLoadingScene();
    }

    private void _OnTutorialLoadingSceneLoaded()
    {
        // With an override course the tutorial returns to the race editor, and the override is
        // cleared so the next load goes to the lobby path.
        GameManager.Instance.SceneController.OnTutorialLoadingLoaded -= _OnTutorialLoadingSceneLoaded;
        if (m_overrideRaceCourse != null)
        {
            m_overrideRaceCourse = null;
            GameManager.Instance.SceneController.LoadRaceEditorScene();
        }
        else
        {
            if (NetworkManager.Instance != null)
            {
                NetworkManager.Instance.ReturnToLobby();
            }
            else
            {
                GameManager.Instance.SceneController.LoadLobbyScene();
            }
        }
    }

    protected void CallWhenBoatSet()
    {
        // Re-schedules itself every 0.01 s until user 0 has a boat object, then colours the boat
        // red if it has a BoatDecoration.
        if (UsersManager.Instance.GetUserById(0).BoatData.BoatObject != null)
        {
            BoatDecoration boatDecoration = UsersManager.Instance.GetUserById(0).BoatData.BoatObject.GetComponent<BoatDecoration>();
            if (boatDecoration)
                boatDecoration.SetColors(Color.red, Color.red);
        }
        else
        {
            TutorialManager.Instance.CoroutineProxy.DelayedCall(CallWhenBoatSet, 0.01f);
        }
    }
}
