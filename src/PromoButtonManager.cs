/*
 * Shows a promo-pack button with halo, particles and shadow while the player's promo pack is on
 * offer, counts down its remaining time, and pins the container to the credits anchor on screen. A
 * coroutine waits for the player and lobby data, subscribes RefreshVisual to player-detail
 * updates, and then either hides the whole object or shows the button. The object is hidden when
 * there is no pack or PlayerPrefs marks the pack as bought; otherwise the button shows and the
 * popup opens once. Update hides the object once the offer's end time passes, and OnDestroy
 * removes the subscription.
 */
using TMPro;
using UnityEngine;

public class PromoButtonManager : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI timer;
    [SerializeField] private GameObject button = null;
    [SerializeField] private GameObject halo = null;
    [SerializeField] private GameObject particles = null;
    [SerializeField] private GameObject m_shadow = null;

    [SerializeField] private RectTransform m_containerTransform = null;
    private Camera m_cameraMain = null;
    private Camera m_cameraOrtho = null;
    private RectTransform m_containerTransformParent = null;

    private PlayerDetails.PromoPack pack;
    /// <summary>
    /// Static, so after OpenPromoPopup sets it, no instance opens the popup automatically again.
    /// </summary>
    public static bool packPopupAlreadyOpenedKey = false;
    /// <summary>
    /// Prefix for a PlayerPrefs key: the pack's productId is appended, and a stored value of 1
    /// hides the button.
    /// </summary>
    public const string packAlreadtBoughtKey = "packPromoAlreadyBought";

    void Start () 
    {
        if (isActiveAndEnabled)
        {
            // Restarting drops any earlier wait, so only one initialization runs at a time.
            StopAllCoroutines ();
            StartCoroutine (InitPromoButton ());
        }
    }

    /// <summary>
    /// Handler for OnPlayerDetailsUpdated; both arguments are ignored and the whole initialization
    /// reruns.
    /// </summary>
    public void RefreshVisual(PlayerDetails playerDetails, bool force)
    {
        if (isActiveAndEnabled)
        {
            StopAllCoroutines();
            StartCoroutine(InitPromoButton());
        }
    }

    System.Collections.IEnumerator InitPromoButton()
    {
        // Everything starts hidden and pack is cleared, which stops the countdown until fresh data
        // arrives.
        button.SetActive(false);
        halo.SetActive(false);
        particles.SetActive(false);
        m_shadow.SetActive(false);
        pack = null;

        yield return new WaitUntil(() => {
            return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded && Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.playerDetails != null;
        });

        // Removing before adding keeps exactly one subscription across reruns.
        Singleton<PlayerManager>.Instance.OnPlayerDetailsUpdated -= RefreshVisual;
        Singleton<PlayerManager>.Instance.OnPlayerDetailsUpdated += RefreshVisual;

        if (Singleton<GameSparksManager>.Instance.playerDetails.promoPack == null || PlayerPrefs.GetInt (packAlreadtBoughtKey + Singleton<GameSparksManager>.Instance.playerDetails.promoPack.productId, 0) == 1)
        {
            // Once the object is inactive, later RefreshVisual calls do nothing, because they
            // check isActiveAndEnabled.
            gameObject.SetActive(false);
        }
        else
        {
            button.SetActive(true);
            halo.SetActive(true);
            m_shadow.SetActive(true);
            particles.SetActive(true);
            pack = Singleton<GameSparksManager>.Instance.playerDetails.promoPack;

            if (!packPopupAlreadyOpenedKey)
            {
               OpenPromoPopup();
            }
        }

        yield return null;
    }

    void Update()
    {
        if (pack != null)
        {
            // Both values are Unix seconds, so 3725 s left shows "1h 02m 05s", 125 s shows "2m
            // 05s" and 45 s shows "45s".
            if (pack.endOfPromo >= TimeUtils.UnixTimeStampNowInSecs)
            {
                System.TimeSpan t = System.TimeSpan.FromSeconds(pack.endOfPromo - TimeUtils.UnixTimeStampNowInSecs);

                string timeStr;
                if (t.TotalMinutes < 1){
                    timeStr = string.Format("{0}s", t.Seconds);
                }
                else if (t.TotalHours < 1)
                {
                    timeStr = string.Format("{0}m {1:D2}s", t.Minutes, t.Seconds);
                }
                else
                {
                    // TotalHours is cast to int, so days roll into hours; for example, 90000 s
                    // shows "25h 00m 00s".
                    timeStr = string.Format("{0}h {1:D2}m {2:D2}s", ((int)t.TotalHours), t.Minutes, t.Seconds);
                }

                timer.text = timeStr;
            }
            else
            {
                // Expired offer: pack is cleared and the object hidden.
                pack = null;
                gameObject.SetActive(false);
            }
        }

        #region Visual Placement
        // Placement runs every frame whether or not a pack exists, with both cameras cached after
        // the first successful lookup.
        if (null != Singleton<CurrenciesManager>.Instance)
        {
            if (null == m_cameraMain)
            {
                m_cameraMain = Camera.main;
                // Returning skips placement this frame and retries the lookup next frame.
                if (null == m_cameraMain) { return; }
            }

            if (null == m_cameraOrtho)
            {
                m_cameraOrtho = CameraUtils.GetCamera("OrthoCamera");
                if (null == m_cameraOrtho) { return; }
            }

            if (null == m_containerTransformParent)
            {
                m_containerTransformParent = m_containerTransform.parent.GetComponent<RectTransform>();
            }

            Vector3 p = Camera.main.WorldToScreenPoint(Singleton<CurrenciesManager>.Instance.AnchorCreditsSide.position);
            Vector2 rectPoint;
            // The credits anchor's world position is projected to screen through the main camera,
            // then into the container parent's local space using the ortho camera as the UI
            // camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_containerTransformParent, m_cameraMain.WorldToScreenPoint(Singleton<CurrenciesManager>.Instance.AnchorCreditsSide.position), m_cameraOrtho, out rectPoint);

            // The Vector2 is assigned to localPosition, so z becomes 0.
            m_containerTransform.localPosition = rectPoint;
        }
        #endregion
    }

    public void OpenPromoPopup()
    {
        // The flag is set only when these conditions hold, and it is set even if no
        // PromoPopupDialog exists to show.
        if (Singleton<PlayerManager>.Instance.IsLobbyLoaded && Singleton<GameSparksManager>.Instance != null && Singleton<GameSparksManager>.Instance.playerDetails != null)
        {
            PromoButtonManager.packPopupAlreadyOpenedKey = true;

            if (Singleton<PromoPopupDialog>.Instance != null)
            {
                Singleton<PromoPopupDialog>.Instance.Show();
            }
        }
    }

    private void OnDestroy()
    {
        // Skipped when no PlayerManager exists.
        if(Singleton<PlayerManager>.Instance != null)
        {
            Singleton<PlayerManager>.Instance.OnPlayerDetailsUpdated -= RefreshVisual;
        }
    }
}
