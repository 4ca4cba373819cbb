/*
 * Displays one loot-box slot: an object container that slides to a height per state (empty,
 * locked, unlocked, ready), a timer, and an open button whose face depends on the state.
 * LootBoxesDisplayer calls Init with the slot's data. Init may run a one-off drop animation before
 * handing over to SetState, which lays out the UI and starts the height coroutine. Update counts
 * down an unlocked box each frame and switches it to ready when its time is reached. Clicks go to
 * popups or to the server, and state changes are broadcast through
 * LootBoxesDisplayer.RefreshLootBoxDisplay so every slot redraws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LootBoxDisplayer : MonoBehaviour
{
    [SerializeField] private LootBoxesDisplayer parent;
    [SerializeField] private GameObject container;
    [SerializeField] private GameObject timerContainer;
    [SerializeField] private GameObject horlogeContainer;
    [SerializeField] private TextMeshProUGUI timerDuration;
    [SerializeField] private GameObject openButton;
    [SerializeField] private GameObject openButtonReadyContainer;
    [SerializeField] private GameObject openButtonUnlockedContainer;
    [SerializeField] private GameObject openButtonLockedContainer;
    [SerializeField] private TextMeshProUGUI openButtonPrice;
    [SerializeField] private Color readyColor;
    [SerializeField] private Color timerColor;
    [SerializeField] private GameObject bidonContainer;
    [SerializeField] private GameObject bidonReadyContainer;

    [SerializeField] private GameObject haloSpe;
    [SerializeField] private RectTransform rayonBack;
    [SerializeField] private RectTransform halo;
    [SerializeField] private GameObject haloMagic;
    [SerializeField] private ParticleSystem particle;

    /// <summary>
    /// The running animations are kept so a new state can stop the old coroutine before starting
    /// another.
    /// </summary>
    private IEnumerator bidonAnimation;
    private IEnumerator buttonAnimation;
    private BidonAppearanceManager appearanceManager;

    /// <summary>
    /// Slot data. This class writes its state, firstTime and unlockedTime fields.
    /// </summary>
    public PlayerDetails.LootBox data { get; private set; }

    /// <summary>
    /// Target local y for the current state: -80 empty, -52.5 locked, -47.5 unlocked, -40 ready.
    /// </summary>
    private float heightGoal;
    /// <summary>
    /// Blocks repeated StartCan requests while one is waiting for its response.
    /// </summary>
    private bool interactable;

    private void Start()
    {
        // The container stays hidden until Init. Reading renderer.material gives each renderer its
        // own material instance before its render queue is set to 2002.
        container.SetActive(false);
        interactable = true;
        heightGoal = -80f;
        Renderer[] bidonRenderers = bidonContainer.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in bidonRenderers)
        {
            renderer.material.renderQueue = 2002;
        }
    }

    public void Init(PlayerDetails.LootBox _data, bool _anim = true)
    {
        data = _data;
        container.SetActive(true);
        appearanceManager = new BidonAppearanceManager(data.type, bidonContainer.transform);

        // Boxes of type "signup" always take the first-time drop.
        if(data.type == "signup")
        {
            data.firstTime = true;
        }

        // The empty layout is applied first without animation, then the real state is restored for
        // the drop coroutine to apply later. firstTime is cleared so later Init calls do not
        // replay the drop.
        if (data.firstTime && data.state != LootBoxState.empty)
        {
            LootBoxState savedState = data.state;
            data.state = LootBoxState.empty;
            SetState(false);
            data.state = savedState;
            data.firstTime = false;
            if (bidonAnimation != null) StopCoroutine(bidonAnimation);
            bidonAnimation = AnimateBidonFirstTime(-52.5f);
            // A coroutine cannot start on an inactive component, so the real state is applied
            // directly instead of the drop.
            if (isActiveAndEnabled) StartCoroutine(bidonAnimation);
            else SetState(_anim);
        }
        else
        {
            SetState(_anim);
        }
    }

    /// <summary>
    /// Each branch sets the button, timer, effects, colour and target height for one state. With
    /// _anim false, the object snaps to its height first, so the AnimateBidon that follows has no
    /// distance left to travel. A state outside the four branches changes nothing.
    /// </summary>
    private void SetState(bool _anim)
    {
        if (data.state == LootBoxState.empty)
        {
            openButton.SetActive(false);
            if (buttonAnimation != null)
                StopCoroutine(buttonAnimation);
            timerContainer.SetActive(false);
            appearanceManager.SetEffectDisplay(false, haloSpe, rayonBack, halo, haloMagic, particle);
            heightGoal = -80f;
            if (!_anim) bidonContainer.transform.localPosition = new Vector3(0, heightGoal, 0);
            if (bidonAnimation != null) StopCoroutine(bidonAnimation);
            bidonAnimation = AnimateBidon(heightGoal);
            // Coroutines start only on an active, enabled component; OnEnable reapplies the state
            // when the component comes back.
            if (isActiveAndEnabled) StartCoroutine(bidonAnimation);
            bidonReadyContainer.SetActive(false);
        }
        else if(data.state == LootBoxState.locked)
        {
            openButton.SetActive(true);
            if (buttonAnimation != null)
                StopCoroutine(buttonAnimation);
            openButton.GetComponent<CanvasGroup>().alpha = 1f;
            timerContainer.SetActive(true);
            horlogeContainer.SetActive(false);
            // Locked boxes show their unlock duration in hours, for example lockedTime 3 shows
            // "3h".
            timerDuration.text = data.lockedTime.ToString() + "h";
            appearanceManager.SetEffectDisplay(false, haloSpe, rayonBack, halo, haloMagic, particle);
            // The slot gets readyColor only while no box is unlocking, which is the case where a
            // click starts an unlock.
            container.GetComponent<SpriteSwapButton>().MainColor = parent.GetNbOfUnlockedLootbox() == 0 ? readyColor : timerColor;
            openButtonReadyContainer.SetActive(false);
            openButtonUnlockedContainer.SetActive(false);
            openButtonLockedContainer.SetActive(true);

            heightGoal = -52.5f;
            if (!_anim) bidonContainer.transform.localPosition = new Vector3(0, heightGoal, 0);
            if (bidonAnimation != null) StopCoroutine(bidonAnimation);
            bidonAnimation = AnimateBidon(heightGoal);
            if (isActiveAndEnabled) StartCoroutine(bidonAnimation);
            bidonReadyContainer.SetActive(false);
        }
        else if (data.state == LootBoxState.unlocked)
        {
            openButton.SetActive(true);
            if (buttonAnimation != null) StopCoroutine(buttonAnimation);
            buttonAnimation = AnimateButton(openButton.GetComponent<CanvasGroup>());
            // Unlocked: the button fades in after a delay when animated, and otherwise appears at
            // full alpha.
            if (_anim && isActiveAndEnabled) StartCoroutine(buttonAnimation);
            else openButton.GetComponent<CanvasGroup>().alpha = 1;
            timerContainer.SetActive(true);
            horlogeContainer.SetActive(true);
            appearanceManager.SetEffectDisplay(false, haloSpe, rayonBack, halo, haloMagic, particle);
            container.GetComponent<SpriteSwapButton>().MainColor = timerColor;
            openButtonReadyContainer.SetActive(false);
            openButtonUnlockedContainer.SetActive(true);
            openButtonLockedContainer.SetActive(false);
            heightGoal = -47.5f;
            if (!_anim) bidonContainer.transform.localPosition = new Vector3(0, heightGoal, 0);
            if (bidonAnimation != null) StopCoroutine(bidonAnimation);
            bidonAnimation = AnimateBidon(heightGoal);
            if (isActiveAndEnabled) StartCoroutine(bidonAnimation);
            bidonReadyContainer.SetActive(false);
        }
        else if(data.state == LootBoxState.ready)
        {
            openButton.SetActive(true);
            if (buttonAnimation != null) StopCoroutine(buttonAnimation);
            openButton.GetComponent<CanvasGroup>().alpha = 1f;
            timerContainer.SetActive(false);
            // The ready state is the only one that turns the effects on.
            appearanceManager.SetEffectDisplay(true, haloSpe, rayonBack, halo, haloMagic, particle);
            container.GetComponent<SpriteSwapButton>().MainColor = readyColor;
            openButtonReadyContainer.SetActive(true);
            openButtonUnlockedContainer.SetActive(false);
            openButtonLockedContainer.SetActive(false);
            heightGoal = -40f;
            if (!_anim) bidonContainer.transform.localPosition = new Vector3(0, heightGoal, 0);
            if (bidonAnimation != null) StopCoroutine(bidonAnimation);
            bidonAnimation = AnimateBidon(heightGoal);
            if (isActiveAndEnabled) StartCoroutine(bidonAnimation);
            bidonReadyContainer.SetActive(true);
        }
    }

    private void OnEnable()
    {
        // Unity stops coroutines on deactivation, so on re-enable the current state is reapplied
        // without animation, snapping the object to its height.
        if(data != null)
        {
            SetState(false);
        }
    }

    /// <summary>
    /// Hides the button, waits 2 s, then fades alpha in along an ease-out curve over about 1 s of
    /// frame time.
    /// </summary>
    private IEnumerator AnimateButton(CanvasGroup canvas)
    {
        canvas.alpha = 0f;
        yield return new WaitForSeconds(2f);
        float timer = 0f;
        while(timer < 1f)
        {
            float ratio = Transitions.getTransition(Transitions.Type.easeOut, timer);
            canvas.alpha = ratio;
            timer += Time.deltaTime;
            yield return null;
        }
        canvas.alpha = 1f;
        yield return null;
    }

    /// <summary>
    /// Moves from the current y to goalHeight over about 3 s, since the timer grows by 0.33 per
    /// second. LerpUnclamped lets the elastic curve overshoot past the goal, and the end snaps
    /// exactly to goalHeight.
    /// </summary>
    private IEnumerator AnimateBidon(float goalHeight)
    {
        float startPos = bidonContainer.transform.localPosition.y;
        float timer = 0f;

        while (timer < 1f)
        {
            float ratio = Transitions.getTransition(Transitions.Type.easeOutElastic, timer);
            float heightValue = Mathf.LerpUnclamped(startPos, goalHeight, ratio);
            bidonContainer.transform.localPosition = new Vector3(0, heightValue, 0);
            timer += Time.deltaTime * 0.33f;
            yield return null;
        }
        bidonContainer.transform.localPosition = new Vector3(0, goalHeight, 0);
        yield return null;
    }

    /// <summary>
    /// Drops from y 450: a 0.5 s pause while the fall sound plays, then an elastic fall whose timer
    /// grows by 0.12 per second.
    /// </summary>
    private IEnumerator AnimateBidonFirstTime(float goalHeight)
    {
        bidonContainer.transform.localPosition = new Vector3(0, 450f, 0);

        float startPos = 450f;
        SoundPlayer fallSound = Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Fall, null, true);
        float timer = 0f;
        while (timer < 0.5f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        timer = 0f;
        bool splash = false;
        bool enableState = false;
        while (timer < 1f)
        {
            if(!enableState)
            {
                float ratio = Transitions.getTransition(Transitions.Type.easeOutElastic, timer);
                float heightValue = Mathf.LerpUnclamped(startPos, goalHeight, ratio);
                bidonContainer.transform.localPosition = new Vector3(0, heightValue, 0);
            }

            // Splash at timer 0.06, about 0.5 s into the fall, which also stops the fall sound.
            if(!splash && timer > 0.06f)
            {
                Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Splash, null, true);
                fallSound.Stop();
                splash = true;
            }

            // At 0.08, about 0.67 s in, SetState(true) stops the coroutine held in bidonAnimation,
            // which is this one. It then starts AnimateBidon toward the state's height from
            // wherever the drop has reached.
            if (!enableState && timer > 0.08f)
            {
                SetState(true);
                enableState = true;
            }
            timer += Time.deltaTime * 0.12f;
            yield return null;
        }
        // Plays the splash and applies the state here if the loop ended without crossing those
        // thresholds.
        if (!splash)
        {
            Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Splash, null, true);
            fallSound.Stop();
        }
        if (!enableState)
        {
            SetState(true);
        }
        bidonContainer.transform.localPosition = new Vector3(0, goalHeight, 0);
        yield return null;
    }

    /// <summary>
    /// Routes by state. Unlocked opens the early-open popup. Locked starts an unlock when no box is
    /// unlocking and otherwise opens that same popup. Ready opens the open screen, and empty
    /// toggles the help bubble for this slot.
    /// </summary>
    public void OnButtonClick()
    {
        if (data != null)
        {
            if (data.state == LootBoxState.unlocked)
            {
                Singleton<EarlyOpenPopupDialog>.Instance.Show(data);
            }
            else if (data.state == LootBoxState.locked)
            {
                if (parent.GetNbOfUnlockedLootbox() == 0)
                {
                    if (interactable)
                    {
                        interactable = false;
                        // Server call to start unlocking this slot; interactable stays false until
                        // the response arrives.
                        Singleton<GameSparksManager>.Instance.StartCan(OnStartCanResponse, data.slot);
                    }
                }
                else
                {
                    Singleton<EarlyOpenPopupDialog>.Instance.Show(data);
                }
            }
            else if (data.state == LootBoxState.ready)
            {
                Singleton<LootBoxOpenScreen>.Instance.Show(data);
            }
            else if (data.state == LootBoxState.empty)
            {
                parent.ShowHelpBubble(data.slot);
            }
        }
    }
    private void OnStartCanResponse(Services.GameSparks.ResponseStartCan response)
    {
        // Re-enabled even on error, so the player can click again.
        interactable = true;
        if (response != null && !response.HasError)
        {
            // Unlock end in seconds: the current timestamp divided by 1000, plus lockedTime hours.
            // For example, lockedTime 3 adds 10800 s.
            data.unlockedTime = (TimeUtils.UnixTimeStampNow / 1000) + (3600 * data.lockedTime);
            data.state = LootBoxState.unlocked;
            // The static refresh redraws every slot with animation, so other slots recolour as
            // well.
            if(LootBoxesDisplayer.RefreshLootBoxDisplay != null)
            {
                LootBoxesDisplayer.RefreshLootBoxDisplay(true);
            }
        }
    }

    private void Update()
    {
        // Runs only once server settings are loaded, because the speed-up price comes from them.
        if(Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.ServerSettingsResponse != null && Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings != null && data != null)
        {
            if (data.state == LootBoxState.unlocked)
            {
                // Once the unlock time is reached, the box becomes ready, a sound plays and all
                // slots refresh.
                if(data.unlockedTime <= TimeUtils.UnixTimeStampNowInSecs)
                {
                    data.state = LootBoxState.ready;
                    Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Ding, null, true);
                    if (LootBoxesDisplayer.RefreshLootBoxDisplay != null)
                    {
                        LootBoxesDisplayer.RefreshLootBoxDisplay(true);
                    }
                }
                else
                {
                    // Remaining seconds, formatted by size: 45 s gives "45s", 125 s gives "2m
                    // 05s", and 3725 s gives "1h 02m 05s".
                    TimeSpan elapsed = TimeSpan.FromSeconds(data.unlockedTime - TimeUtils.UnixTimeStampNowInSecs);
                    string text;
                    if (elapsed.TotalMinutes < 1)
                    {
                        text = string.Format("{0}s", elapsed.Seconds);
                    }
                    else
                    {
                        if (elapsed.TotalHours < 1)
                        {
                            text = string.Format("{0}m {1:D2}s", elapsed.Minutes, elapsed.Seconds);
                        }
                        else
                        {
                            text = string.Format("{0}h {1:D2}m {2:D2}s", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
                        }
                    }
                    timerDuration.text = text;
                    // The price to open now depends on the remaining minutes.
                    openButtonPrice.text = Singleton<GameManager>.Instance.ServerSettingsResponse.serverSettings.speedUp.GetPrice(elapsed.TotalMinutes).ToString();
                }
            }
        }
    }
}
