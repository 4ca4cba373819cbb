/*
 * Asks SpritesManager for the course picture, then shows it with a MoveUIElementTo animation and
 * plays that animation in reverse once the race reaches Racing. Start and then Update call _Init
 * until a request is issued. _OnRaceCoursePicture either starts the _Show coroutine or sets
 * m_hasPushShow so that OnEnable starts it later. The animation's FinishCallback calls
 * _OnAnimFinish, which either marks the picture as shown or tears it down. m_isInitializing keeps
 * a second request from starting, and m_isHiding keeps hides from overlapping.
 */
using Services.GameSparks;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using AlvaRen.Common;
using AlvaRen.Common.Config;

/// <summary>
/// Loads the course picture, shows it with an animation and hides it once the race reaches
/// Racing. While it is shown, the listed objects are deactivated.
/// </summary>
public class RaceCourseStartImage : MonoBehaviour {

    [SerializeField]
    private float m_minShowDelayS = 10f;

    [SerializeField]
    private Transform m_container = null;

    [SerializeField]
    private Image m_image = null;

    [SerializeField]
    private MoveUIElementTo m_showAnim = null;

    [SerializeField]
    private GameObject[] m_toHideOnShowing = null;


    private float m_currentShowDelayS;

    private bool m_isHiding;
    private bool m_isShowing;

    private bool m_isInit;
    private bool m_isInitializing;

    private bool m_hasPushShow;

    private void Awake() {
        if(m_image == null) {
            m_image = GetComponentInChildren<Image>(true);
        }

        m_image.preserveAspect = true;

        if(m_showAnim == null) {
            m_showAnim = m_image.GetComponent<MoveUIElementTo>();

            if(m_showAnim == null) {
                // If neither the image nor this field supplies an animation, m_container must be
                // assigned, because it is searched here and used again in Start.
                m_showAnim = m_container.GetComponentInParent<MoveUIElementTo>();
            }
        }

        m_currentShowDelayS = m_minShowDelayS;
    }

    private void Start() {
        // Subscribed before _Init, so the finish of the first show animation reaches
        // _OnAnimFinish.
        m_showAnim.FinishCallback += _OnAnimFinish;
        m_container.gameObject.SetActive(false);

        _Init();
    }

    private void OnEnable() {
        // Restarts a show that was deferred while this object was disabled, or one that was
        // interrupted with the container still active, using a fixed 0.5 s delay.
        if(m_hasPushShow || m_container.gameObject.activeSelf) {
            m_hasPushShow = false;

            StopAllCoroutines();
            StartCoroutine(_Show(0.5f));
        }
    }

    private void OnDestroy() {
        if(m_showAnim != null) {
            m_showAnim.FinishCallback -= _OnAnimFinish;
        }

        if(m_image != null) {
            m_image.sprite = null;
        }

        if(m_container != null) {
            m_container.gameObject.SetActive(false);
        }

        m_isShowing = false;
        m_isHiding = false;
        m_isInitializing = false;
        m_isInit = false;
        m_hasPushShow = false;
    }

    private void Update() {
        // Keeps retrying _Init every frame until _Show has finished and set m_isInit.
        if(!m_isInit) {
            _Init();
            return;
        }

        // The race-state check runs only after the show animation has reported its end, because
        // only that sets m_isShowing.
        if(m_isHiding || !m_isShowing) {
            return;
        }

        // This is the time left before the reverse animation starts. For example, with the 10 s
        // minimum, a picture shown for 4 s plays its reverse after a 6 s delay.
        m_currentShowDelayS -= Time.deltaTime;

        GameplayManager gameplayManager = GameplayManager.Instance;

        // Compares by enum order: a missing manager, or any state from Racing on, hides the
        // picture with an animation.
        if(gameplayManager == null || (byte)gameplayManager.RaceState >= (byte)AlvaRen.Common.Protocol.RaceStateIDs.Racing) {
            _Hide(true);
        }
    }

    private void _Init() {
        // Every early exit below clears this flag so that Update can retry. Once a sprite request
        // is issued, the flag stays set until _Show completes.
        if(m_isInitializing) {
            return;
        }

        m_isInitializing = true;

        GameplayManager gameplayManager = GameplayManager.Instance;

        if(gameplayManager == null) {
            m_isInitializing = false;
            return;
        }

        // Returns without clearing m_isInitializing, so later calls stop at the guard and no
        // picture is requested for a race that has already finished.
        if((byte)GameplayManager.Instance.RaceState >= (byte)AlvaRen.Common.Protocol.RaceStateIDs.Finished) {
            return;
        }

        SpritesManager spritesManager = SpritesManager.Instance;

        if(spritesManager == null) {
            m_isInitializing = false;
            return;
        }

        Challenge? challenge = gameplayManager.GetCurrentChallenge();

        if(!challenge.HasValue) {
            m_isInitializing = false;
            return;
        }

        Challenge c = challenge.Value;

        // A course id of zero or less makes the code fall back to the picture URL in the level's
        // challenge config.
        if(c.course.id <= 0f) {
            ChallengeConfig.RaceCourseConfig cConfig = GameplayManager.Instance.LevelConfig?.Challenge?.RaceCourse;

            if(cConfig == null) {
                m_isInitializing = false;
                return;
            }

            spritesManager.GetSprite(cConfig.PictureUrlCompleteWhite, _OnRaceCoursePicture, true);
            return;
        }

        spritesManager.GetSprite(c.course.PictureWhite, _OnRaceCoursePicture, true);
    }

    private void _OnRaceCoursePicture(Sprite sprite) {
        // A picture that arrives after a hide has started is dropped.
        if(m_isHiding) {
            return;
        }

        if(sprite == null) {
            // With no sprite, the code tears down immediately, without animation.
            _Hide();
            return;
        }

        m_currentShowDelayS = m_minShowDelayS;

        m_image.sprite = sprite;

        // Cancels any _Show that is still waiting, so only the newest picture is shown.
        StopAllCoroutines();

        if(isActiveAndEnabled) {
            StartCoroutine(_Show());
        } else {
            // Coroutines cannot start on an inactive object, so the show is replayed by OnEnable.
            m_hasPushShow = true;
        }
    }

    /// <summary>
    /// NaN is passed straight to Play unless OnEnable supplies 0.5.
    /// </summary>
    private IEnumerator _Show(float overrideDelayS = float.NaN) {
        GameplayManager gameplayManager = GameplayManager.Instance;

        if(gameplayManager == null) {
            _Hide();
            yield break;
        }

        if(!gameplayManager.IsInit) {
            yield return new WaitUntil(() => {
                return gameplayManager.IsInit;
            });
        }

        // A hide that started while the coroutine waited for the manager cancels the show.
        if(m_isHiding) {
            yield break;
        }

        yield return null;

        _UpdateObjectsToHide(true);

        m_container.gameObject.SetActive(true);
        m_showAnim.Play(overrideDelayS);

        // Initialization counts as done only here, and that stops Update from calling _Init.
        m_isInitializing = false;
        m_isInit = true;
    }

    private void _Hide(bool shouldAnimate = false) {
        if(m_isHiding) {
            return;
        }

        m_isHiding = true;

        // With no animation, _OnAnimFinish runs at once, and it clears m_isHiding again.
        if(!shouldAnimate) {
            _OnAnimFinish(true);
            return;
        }

        // m_isHiding stays set until the reverse animation reports its end. The delay is reset for
        // the next show.
        m_showAnim.PlayReverse(m_currentShowDelayS, false);
        m_currentShowDelayS = m_minShowDelayS;
    }

    private void _OnAnimFinish(bool isHide) {
        m_isHiding = false;

        // False marks the end of the show animation, which turns on Update's countdown and
        // race-state check.
        if(!isHide) {
            m_isShowing = true;
            return;
        }

        _UpdateObjectsToHide(false);

        m_isShowing = false;
        m_image.sprite = null;
        m_container.gameObject.SetActive(false);
    }

    private void _UpdateObjectsToHide(bool shouldHide) {
        // Null entries are skipped, so destroyed objects in the list do no harm.
        foreach(GameObject go in m_toHideOnShowing) {
            if(go == null) {
                continue;
            }

            go.SetActive(!shouldHide);
        }
    }
}
