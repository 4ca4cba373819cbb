/*
 * Drives scene changes behind a loading screen built from layered images that slide in from
 * opposite screen corners. A scene request records NextScene and starts a fade-in coroutine that
 * configures one tween per image. Update advances those tweens, mirrors the first one's progress
 * into the blocker's alpha, and loads NextScene when a fade-in finishes. Unity's sceneLoaded
 * callback, subscribed only once GameManager is initialised, updates the current and previous
 * scene flags, fires events and picks music. It then schedules a fade-out gated on readiness
 * conditions, and Update hides the blocker once that fade-out ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

//! Utility for easy multi-scene relationship
public class SceneController : MonoBehaviour
{
    /// <summary>
    /// In covers the screen, with blocker alpha following tween progress. Out uncovers it, with
    /// alpha following one minus progress. None means Update drives nothing.
    /// </summary>
    public enum FadeDir
    {
        None = 0,
        Out = -1,
        In = 1
    };

    /// <summary>
    /// Each image layer after the first starts DelayBetweenLayers later and runs that much shorter.
    /// For example, TimeS 0.4, DelayS 0 and DelayBetweenLayers 0.2 give three layers durations 0.4,
    /// 0.2 and 0.0 with delays 0, 0.2 and 0.4.
    /// </summary>
    [System.Serializable]
    public class MoveTweenSetup
    {
        public float DelayS = 0f;
        public float OrigExtent = 400f;
        public float TimeS = 0.4f;
        public float DelayBetweenLayers = 0.2f;
        public Transitions.Type TransitionFadeIn = Transitions.Type.easeOut;
        public Transitions.Type TransitionFadeOut = Transitions.Type.easeIn;
    }

    //! Event handling
    public event UnityAction OnSceneChange
    {
        add { onSceneChange.AddListener(value); }
        remove { onSceneChange.RemoveListener(value); }
    }
    public event UnityAction OnSceneLoaded
    {
        add { onSceneLoaded.AddListener(value); }
        remove { onSceneLoaded.RemoveListener(value); }
    }

    public event UnityAction OnGameplaySceneLoaded
    {
        add { onGameplaySceneLoaded.AddListener(value); }
        remove { onGameplaySceneLoaded.RemoveListener(value); }
    }
    public event UnityAction OnTutorialLoadingLoaded
    {
        add { onTutorialLoadingLoaded.AddListener(value); }
        remove { onTutorialLoadingLoaded.RemoveListener(value); }
    }
    public event UnityAction OnLobbySceneLoaded
    {
        add { onLobbySceneLoaded.AddListener(value); }
        remove { onLobbySceneLoaded.RemoveListener(value); }
    }
    public event UnityAction OnLoadingSceneLoaded
    {
        add { onLoadingSceneLoaded.AddListener(value); }
        remove { onLoadingSceneLoaded.RemoveListener(value); }
    }

    public event UnityAction OnMarinaSceneLoaded
    {
        add { onMarinaSceneLoaded.AddListener(value); }
        remove { onMarinaSceneLoaded.RemoveListener(value); }
    }

    public event UnityAction<float> OnFadeProgressChanged
    {
        add { onFadeProgressChanged.AddListener(value); }
        remove { onFadeProgressChanged.RemoveListener(value); }
    }
    public event UnityAction OnSceneFadeStart
    {
        add { onSceneFadeStart.AddListener(value); }
        remove { onSceneFadeStart.RemoveListener(value); }
    }
    public event UnityAction OnSceneFadeEnd
    {
        add { onSceneFadeEnd.AddListener(value); }
        remove { onSceneFadeEnd.RemoveListener(value); }
    }

    public bool IsFading
    {
        get { return m_fadeDir != FadeDir.None; }
    }
    /// <summary>
    /// Requires alpha exactly 0, which only Update sets when a fade-out ends.
    /// </summary>
    public bool IsFadingDone
    {
        get { return m_fadeDir == FadeDir.None && m_loadingBlockerCanvasGroup.alpha == 0f; }
    }
    public FadeDir CurrentFadeDirection
    {
        get { return m_fadeDir; }
    }
    /// <summary>
    /// TimeS plus the largest of the three delays. The defaults 0.4 + max(0, 0, 2) give 2.4
    /// seconds.
    /// </summary>
    public float MaxFadeTimeS
    {
        get { return m_moveTweenSetup.TimeS + Mathf.Max(new float[] { m_moveTweenSetup.DelayS, m_delayFadeInInSeconds, m_delayFadeOutInSeconds }); }
    }

    public string CurrentScene { get { return m_currentScene; } }
    /// <summary>
    /// A non-empty value means a change is pending. _ChangeScene sets it and each scene load clears
    /// it.
    /// </summary>
    public string NextScene { get; private set; }

    public bool IsInGameplayScene { get; private set; }
    public bool IsInLobbyScene { get; private set; }
    public bool IsInLoadingScene { get; private set; }
    public bool IsInTutorialLoadingScene { get; private set; }
    public bool IsInMarinaScene { get; private set; }
    public bool IsInRaceEditorScene { get; private set; }
    public bool IsLoading { get; private set; }
    public bool IsPreviousSceneGameplay { get; private set; }
    public bool IsPreviousSceneLobby { get; private set; }
    public bool IsPreviousSceneLoading { get; private set; }
    public bool IsPreviousSceneTutorialLoading { get; private set; }
    public bool IsPreviousSceneMarina { get; private set; }
    public bool IsPreviousSceneRaceEditor { get; private set; }

    /// <summary>
    /// These must equal the scene names Unity reports, since _OnSceneWasLoaded matches them by
    /// exact string. Any other loaded name is logged as an error.
    /// </summary>
    public const string Loading = "Loading";
    public const string Lobby = "Lobby";
    public const string Gameplay = "Gameplay";
    public const string TutorialLoading = "TutorialLoading";
    public const string Marina = "BoatCustomer";
    public const string RaceEditor = "RaceEditor";

    [Header("Images")]
    [SerializeField]
    private Image[] m_imagesLeft;
    [SerializeField]
    private Image[] m_imagesRight;

    [Header("Setup")]
    [SerializeField]
    private float m_delayFadeInInSeconds = 0f;
    [SerializeField]
    private float m_delayFadeOutInSeconds = 2f;

    [Header("Tweens")]
    [SerializeField]
    private MoveTweenSetup m_moveTweenSetup;
    /// <summary>
    /// Left images occupy the first indices and right images follow, in their array order. The fade
    /// coroutines rely on this split.
    /// </summary>
    protected Tween[] m_moveTweens;

    [Header("References")]
    [SerializeField]
    private CanvasGroup m_loadingBlockerCanvasGroup;
    [SerializeField]
    private GameObject m_container;
    
    [Space(10)]
    [SerializeField]
    private FadeDir m_fadeDir = FadeDir.None;

    [Header("Events Scene")]
    [SerializeField]
    private UnityEvent onGameplaySceneLoaded = new UnityEvent();
    [SerializeField]
    private UnityEvent onTutorialLoadingLoaded = new UnityEvent();
    [SerializeField]
    private UnityEvent onLobbySceneLoaded = new UnityEvent();
    [SerializeField]
    private UnityEvent onLoadingSceneLoaded = new UnityEvent();
    [SerializeField]
    private UnityEvent onMarinaSceneLoaded = new UnityEvent();
    [SerializeField]
    private UnityEvent onSceneChange = new UnityEvent();
    [SerializeField]
    private UnityEvent onSceneLoaded = new UnityEvent();
    [Header("Events Fade")]
    [SerializeField]
    private UnityEvent onSceneFadeStart = new UnityEvent();
    [SerializeField]
    private UnityEvent onSceneFadeEnd = new UnityEvent();
    [SerializeField]
    private UnityEventFloat onFadeProgressChanged = new UnityEventFloat();

    /// <summary>
    /// Starts as Loading, so the first handled scene load marks the previous scene as Loading.
    /// </summary>
    private string m_currentScene = Loading;

    /// <summary>
    /// The previous-scene flags come from the actual active scene, while IsInLoadingScene is set
    /// regardless. One tween is created per image, so every image entry must be non-null.
    /// </summary>
    private void Awake()
    {
        Scene scene = SceneManager.GetActiveScene();
        IsInLoadingScene = true;
        _CheckPreviousScene(scene.name);

        m_loadingBlockerCanvasGroup.gameObject.SetActive(true);

        int numImagesLeft = m_imagesLeft.Length;
        int numImagesRight = m_imagesRight.Length;
        m_moveTweens = new Tween[numImagesRight + numImagesLeft];

        for (int i = 0; i < numImagesLeft; i++)
        {
            m_moveTweens[i] = new Tween(m_imagesLeft[i].gameObject);
        }
        for (int i = 0; i < numImagesRight; i++)
        {
            m_moveTweens[numImagesLeft + i] = new Tween(m_imagesRight[i].gameObject);
        }
    }
    
    /// <summary>
    /// Scene loads that happen before GameManager reports IsInit never reach _OnSceneWasLoaded.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitUntil(() => {
            GameManager inst = GameManager.Instance;
            return inst != null && inst.IsInit;
        });
        SceneManager.sceneLoaded += _OnSceneWasLoaded;
    }

    private void OnDestroy()
    {
        _StopFade();
        SceneManager.sceneLoaded -= _OnSceneWasLoaded;
    }

    /// <summary>
    /// Does nothing while idle. A fade counts as finished on the first frame in which no tween's
    /// Update returns true.
    /// </summary>
    private void Update()
    {
        if (m_fadeDir == FadeDir.None)
            return;

        bool bFade = true;
        int numTweens = m_moveTweens.Length;
        for (int i = 0; i < numTweens; ++i)
        {
            if (m_moveTweens[i].Update())
                bFade = false;

            // Only the first tween sets the alpha. During Out, a Percent of 0.25 gives alpha 0.75.
            if (i == 0)
                m_loadingBlockerCanvasGroup.alpha = (m_fadeDir == FadeDir.Out ? 1 - m_moveTweens[i].Percent : m_moveTweens[i].Percent);
        }
        onFadeProgressChanged.Invoke(m_loadingBlockerCanvasGroup.alpha);

        // When a fade-in finishes, fade end is raised first, then scene change, then the load.
        // With no NextScene pending, only fade end fires.
        if (bFade)
        {
            if (m_fadeDir == FadeDir.In)
            {
                onSceneFadeEnd.Invoke();
                if (!string.IsNullOrEmpty(NextScene))
                {
                    onSceneChange.Invoke();
                    SceneManager.LoadScene(NextScene);
                }
            }
            // Zeroing alpha here lets IsFadingDone become true and makes later FadeOut calls
            // return false.
            if (m_fadeDir == FadeDir.Out)
            {
                m_loadingBlockerCanvasGroup.alpha = 0;
                m_loadingBlockerCanvasGroup.gameObject.SetActive(false);
            }

            m_fadeDir = FadeDir.None;
        }
    }

    public void LoadGameplayScene(bool force = false)
    {
        _ChangeScene(Gameplay, force);
    }
    public void LoadLobbyScene(bool force = false)
    {
        _ChangeScene(Lobby, force);
    }
    public void LoadTutorialLoadingScene(bool force = false)
    {
        _ChangeScene(TutorialLoading, force);
    }
    /// <summary>
    /// Stores 0 as the selected boat and saves it before the transition. The int overload stores
    /// the given id, and LoadMarinaSceneWithLastBoat leaves the stored value untouched.
    /// </summary>
    public void LoadMarinaScene(bool force = false)
    {
        PlayerPrefs.SetInt("obraren.marina.boatIdSelected", 0);
        PlayerPrefs.Save();
        _ChangeScene(Marina, force);
    }
    public void LoadMarinaScene(int boatId, bool force = false)
    {
        PlayerPrefs.SetInt("obraren.marina.boatIdSelected", boatId);
        PlayerPrefs.Save();
        _ChangeScene(Marina, force);
    }
    public void LoadMarinaSceneWithLastBoat(bool force = false)
    {
        _ChangeScene(Marina, force);
    }
    /// <summary>
    /// force bypasses the same-scene check, but the call is still ignored if this scene is already
    /// NextScene.
    /// </summary>
    public void ReloadScene()
    {
        _ChangeScene(CurrentScene, true);
    }

    public void LoadRaceEditorScene(bool force = false)
    {
        _ChangeScene(RaceEditor, force);
    }

    //! Internals
    private void _CheckPreviousScene(string sceneName)
    {
        IsPreviousSceneGameplay = (sceneName == Gameplay);
        IsPreviousSceneLoading = (sceneName == Loading);
        IsPreviousSceneLobby = (sceneName == Lobby);
        IsPreviousSceneMarina = (sceneName == Marina);
        IsPreviousSceneTutorialLoading = (sceneName == TutorialLoading);
        IsPreviousSceneRaceEditor = (sceneName == RaceEditor);
    }

    /// <summary>
    /// The previous flags are computed from m_currentScene before it is overwritten, so this
    /// ordering matters.
    /// </summary>
    private void _OnSceneWasLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("Scene loaded : " + scene.name, this);
        _CheckPreviousScene(m_currentScene);

        if (IsPreviousSceneGameplay)
        {
            FloatingChatMessage.Collection.Clear();
        }

        // For an unknown scene, CurrentScene becomes empty, every IsIn flag stays false, no
        // scene-specific event fires, and only the final network-gated fade-out runs.
        switch (scene.name)
        {
            case Loading:
            case Lobby:
            case Gameplay:
            case TutorialLoading:
            case Marina:
            case RaceEditor:
                m_currentScene = scene.name;
                break;
            default:
                m_currentScene = string.Empty;
                Debug.LogError("Wrong scene loaded: " + scene.name, this);
                break;
        }

        // Clearing this allows _ChangeScene to request the same target again later.
        NextScene = string.Empty;

        IsInLoadingScene = false;
        IsInLobbyScene = false;
        IsInTutorialLoadingScene = false;
        IsInGameplayScene = false;
        IsInMarinaScene = false;
        IsInRaceEditorScene = false;
        switch (CurrentScene)
        {
            case Loading:
                IsInLoadingScene = true;
                break;
            case Lobby:
                IsInLobbyScene = true;
                break;
            case Gameplay:
                IsInGameplayScene = true;
                break;
            case TutorialLoading:
                IsInTutorialLoadingScene = true;
                break;
            case Marina:
                IsInMarinaScene = true;
                break;
            case RaceEditor:
                IsInRaceEditorScene = true;
                break;
        }

        // Fires after the flags are set, so listeners can read them. The scene-specific event and
        // music change come after.
        onSceneLoaded.Invoke();

        // RaceEditor has no scene-specific event here. Loading, TutorialLoading and RaceEditor get
        // no main music call.
        SoundsManager.Instance.KillAll2DSounds();
        switch (CurrentScene)
        {
            case Loading:
                onLoadingSceneLoaded.Invoke();
                break;
            case Lobby:
                onLobbySceneLoaded.Invoke();
                SoundsManager.Instance.SetupMainMusic(SoundMusic.Lobby);
                break;
            case Gameplay:
                onGameplaySceneLoaded.Invoke();
                SoundsManager.Instance.SetupMainMusic(SoundMusic.InGame);
                break;
            case TutorialLoading:
                onTutorialLoadingLoaded.Invoke();
                break;
            case Marina:
                onMarinaSceneLoaded.Invoke();
                SoundsManager.Instance.SetupMainMusic(SoundMusic.Marina);
                break;
        }

        // Passing -1 makes the fade-out delay fall back to m_delayFadeOutInSeconds. false avoids
        // stopping other coroutines when the condition is met.
        if (IsInGameplayScene)
        {
            FadeOut(() => {
                return NetworkManager.Instance.networkCheckStatus
                    && AmbianceManager.Instance != null 
                    && AmbianceManager.Instance.IsLoaded
                    && GameplayManager.Instance != null
                    && GameplayManager.Instance.LevelConfigLoaded;
            }, -1f, false);
            return;
        }
        if (IsInLobbyScene)
        {
            PlayerManager playerManager = PlayerManager.Instance;
            if (playerManager != null)
            {
                if (IsPreviousSceneLoading)
                {
                    // The fade-in and fade-out wait on the same condition. The fade-in uses delay
                    // 0, so its tweens are configured immediately. The fade-out then waits TimeS +
                    // DelayS, the duration of the first layer's covering tween, before sliding the
                    // images back out.
                    FadeIn(() => {
                        return GameSparks.Core.GS.Available && (!GameSparks.Core.GS.Authenticated || playerManager.IsLobbyLoaded);
                    }, 0f, false);
                    FadeOut(() => {
                        return GameSparks.Core.GS.Available && (!GameSparks.Core.GS.Authenticated || playerManager.IsLobbyLoaded);
                    }, m_moveTweenSetup.TimeS + m_moveTweenSetup.DelayS, false);
                    return;
                }
                // The lobby entered from any other scene only waits for the network check and the
                // lobby data.
                FadeOut(() => { return NetworkManager.Instance.networkCheckStatus && playerManager.IsLobbyLoaded; });
                return;
            }
        }
        FadeOut(() => { return NetworkManager.Instance.networkCheckStatus; });
    }

    /// <summary>
    /// The request is ignored if the target is already current (unless forced) or already pending.
    /// For example, calling LoadLobbyScene() while in Lobby returns immediately.
    /// </summary>
    private void _ChangeScene(string sceneName, bool force = false)
    {
        if ((!force && CurrentScene == sceneName) || NextScene == sceneName) return;

        Resources.UnloadUnusedAssets();

        NextScene = sceneName;
        FadeIn();
    }

    //! Fading
    public bool FadeIn(float delayS = -1f, bool shouldStopCurrentFade = true)
    {
        if (m_fadeDir == FadeDir.In)
            return false;

        if (m_fadeDir == FadeDir.None && m_loadingBlockerCanvasGroup.alpha == 1f)
        {
            if (shouldStopCurrentFade)
                _StopFade();
            _ForceLoadNextScene();
            return false;
        }

        if (shouldStopCurrentFade)
            _StopFade();
        if (isActiveAndEnabled)
            StartCoroutine(_FadeInDelayed(delayS < 0f ? m_delayFadeInInSeconds : delayS));
        return true;
    }
    /// <summary>
    /// The delay is passed on unchanged, so -1 is resolved only when the condition holds and the
    /// other FadeIn runs its checks.
    /// </summary>
    public bool FadeIn(Func<bool> predicate, float delayS = -1f, bool shouldStopCurrentFade = true)
    {
        if( isActiveAndEnabled )
            StartCoroutine(_FadeInPredicate(predicate, delayS, shouldStopCurrentFade));
        return true;
    }

    /// <summary>
    /// Returns false when already fading out, or when idle and already uncovered at alpha 0.
    /// </summary>
    public bool FadeOut(float delayS = -1f, bool shouldStopCurrentFade = true)
    {
        if (m_fadeDir == FadeDir.Out || (m_fadeDir == FadeDir.None && m_loadingBlockerCanvasGroup.alpha == 0f))
            return false;

        if (shouldStopCurrentFade)
            _StopFade();
        
        StartCoroutine(_FadeOutDelayed(delayS < 0f ? m_delayFadeOutInSeconds : delayS));
        return true;
    }
    /// <summary>
    /// Unlike the FadeIn counterpart, this resolves a negative delay immediately and starts the
    /// coroutine without checking isActiveAndEnabled.
    /// </summary>
    public bool FadeOut(Func<bool> predicate, float delayS = -1f, bool shouldStopCurrentFade = true)
    {
       StartCoroutine(_FadeOutPredicate(predicate, delayS < 0f ? m_delayFadeOutInSeconds : delayS, shouldStopCurrentFade));
       return true;
    }

    /// <summary>
    /// StopAllCoroutines ends every coroutine on this behaviour, including pending predicate waits
    /// and delayed fades. Tween state is left as is, but Update stops advancing it.
    /// </summary>
    private void _StopFade()
    {
        m_fadeDir = FadeDir.None;
        StopAllCoroutines();
    }

    private IEnumerator _FadeInPredicate(Func<bool> predicate, float delayS = -1f, bool shouldStopCurrentFade = true)
    {
        yield return new WaitUntil(predicate);
        FadeIn(delayS, shouldStopCurrentFade);
    }

    /// <summary>
    /// The blocker activates and the start event fires before the delay. m_fadeDir stays None until
    /// the delay ends, so Update ignores the tweens meanwhile.
    /// </summary>
    private IEnumerator _FadeInDelayed(float delayS = 0f)
    {
        m_loadingBlockerCanvasGroup.gameObject.SetActive(true);
        onSceneFadeStart.Invoke();

        if (delayS > 0f)
            yield return new WaitForSeconds(delayS);

        // On a 1920×1080 screen with OrigExtent 400, left images start at (-2320, -1480) and right
        // images at (2320, 1480). Both move to zero.
        float widthExtent = Screen.width + m_moveTweenSetup.OrigExtent;
        float heightExtent = Screen.height + m_moveTweenSetup.OrigExtent;
        Vector2 origPositionLeft = new Vector2(-widthExtent, -heightExtent);
        Vector2 origPositionRight = new Vector2(widthExtent, heightExtent);

        int numImagesLeft = m_imagesLeft.Length;
        float currTimeS = m_moveTweenSetup.TimeS;
        float currDelays = m_moveTweenSetup.DelayS;
        // The loop runs from the last index down, so the last image in each array gets the full
        // TimeS and no extra delay.
        for (int i = numImagesLeft - 1; i >= 0; --i)
        {
            m_moveTweens[i].TweenPos(origPositionLeft, Vector3.zero, m_moveTweenSetup.TransitionFadeIn, currTimeS, currDelays, true);
            currDelays += m_moveTweenSetup.DelayBetweenLayers;
            currTimeS -= m_moveTweenSetup.DelayBetweenLayers;
        }
        int numImagesTotal = numImagesLeft + m_imagesRight.Length;
        currTimeS = m_moveTweenSetup.TimeS;
        currDelays = m_moveTweenSetup.DelayS;
        for (int i = numImagesTotal - 1; i >= numImagesLeft; --i)
        {
            m_moveTweens[i].TweenPos(origPositionRight, Vector3.zero, m_moveTweenSetup.TransitionFadeIn, currTimeS, currDelays, true);
            currDelays += m_moveTweenSetup.DelayBetweenLayers;
            currTimeS -= m_moveTweenSetup.DelayBetweenLayers;
        }

        m_fadeDir = FadeDir.In;
        SoundsManager.Instance.PlaySound(SoundAction.Whoosh, null, true, 1f);
    }

    private IEnumerator _FadeOutPredicate(Func<bool> predicate, float delayS = -1f, bool shouldStopCurrentFade = true)
    {
        yield return new WaitUntil(predicate);
        FadeOut(delayS, shouldStopCurrentFade);
    }

    /// <summary>
    /// The blocker is not reactivated here, since it is still active after a fade-in.
    /// </summary>
    private IEnumerator _FadeOutDelayed(float delayS = 2f)
    {
        onSceneFadeStart.Invoke();

        if (delayS > 0f)
            yield return new WaitForSeconds(delayS);

        float widthExtent = Screen.width + m_moveTweenSetup.OrigExtent;
        float heightExtent = Screen.height + m_moveTweenSetup.OrigExtent;
        Vector2 targetPositionLeft = new Vector2(-widthExtent, -heightExtent);
        Vector2 targetPositionRight = new Vector2(widthExtent, heightExtent);

        int numImagesLeft = m_imagesLeft.Length;
        float currTimeS = m_moveTweenSetup.TimeS;
        float currDelays = m_moveTweenSetup.DelayS;
        // The loop runs in forward order, the reverse of the fade-in, so the first image leaves
        // first with the full TimeS.
        for (int i = 0; i < numImagesLeft; ++i)
        {
            m_moveTweens[i].TweenPos(Vector3.zero, targetPositionLeft, m_moveTweenSetup.TransitionFadeOut, currTimeS, currDelays, true);
            currDelays += m_moveTweenSetup.DelayBetweenLayers;
            currTimeS -= m_moveTweenSetup.DelayBetweenLayers;
        }
        int numImagesTotal = numImagesLeft + m_imagesRight.Length;
        currTimeS = m_moveTweenSetup.TimeS;
        currDelays = m_moveTweenSetup.DelayS;
        for (int i = numImagesLeft; i < numImagesTotal; ++i)
        {
            m_moveTweens[i].TweenPos(Vector3.zero, targetPositionRight, m_moveTweenSetup.TransitionFadeOut, currTimeS, currDelays, true);
            currDelays += m_moveTweenSetup.DelayBetweenLayers;
            currTimeS -= m_moveTweenSetup.DelayBetweenLayers;
        }

        m_fadeDir = FadeDir.Out;
        SoundsManager.Instance.PlaySound(SoundAction.WhooshReversed, null, true, 1f);

        // The splash is removed only after the lobby's outgoing tweens are configured.
        if (m_currentScene == Lobby)
            LobbyLoadingSplashScreen.Destroy();
    }

    /// <summary>
    /// Reports full progress and the end of the fade without tweening. Only with a NextScene
    /// pending does it also raise scene change and load it.
    /// </summary>
    private void _ForceLoadNextScene()
    {
        onFadeProgressChanged.Invoke(1f);
        onSceneFadeEnd.Invoke();
        if (!string.IsNullOrEmpty(NextScene))
        {
            onSceneChange.Invoke();
            SceneManager.LoadScene(NextScene);
        }
    }
}
