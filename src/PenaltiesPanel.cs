/*
 * Shows the local penalty HUD: a visual root whose repair and rule texts alternate on a sine
 * blink, a countdown with a fill image, and a row of markers dimmed or lit by penalty count.
 * Callers drive it through TurnOn/TurnOff and the RuleNumber, CountdownValue and PenaltiesAmount
 * setters. Awake caches each marker's graphics by index for PenaltiesAmount. Once level config is
 * loaded, it switches the repair text to a slow-down message and hides the markers when penalty
 * speed mode is on. Update also steps any active tweens and drops them once finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PenaltiesPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject visualRoot;
    [SerializeField]
    private GameObject penaltyIcon;
    [SerializeField]
    private TextMeshProUGUI repairText;
    [SerializeField]
    private TextMeshProUGUI ruleText;
    [SerializeField]
    private TextMeshProUGUI ruleNumberText;
    [SerializeField]
    private TextMeshProUGUI countdownText;
    [SerializeField]
    private Image countdownFillImage;
    [SerializeField]
    private GameObject ruleNumberDarkBg;

    [SerializeField]
    private float textBlinkSpeed = 1f;
    [SerializeField]
    private Vector2 toggleAlphas = new Vector2(.5f, 1);

    [Header("Penalties counter")]
    [SerializeField]
    private GameObject[] penaltyMarkers;

    [SerializeField]
    private GameObject WarningSign;
    
    [SerializeField]
    private RectTransform m_warningSignAnchorStart;
    [SerializeField]
    private RectTransform m_WarningSignAnchorEnd;

    [Header("Move Warning sign")]
    [Header("Scale warning sign")]
    [Header("Fade warning sign")]
    private Dictionary<int, List<Graphic>> penaltiesGraphics = new Dictionary<int, List<Graphic>>();

    private int lastPenaltyCount;
    private float textBlinkTimer;
    private Tween scaleTween, moveTween, fadeTween;
    private Image[] signImages;
    private Tween m_bumpTween;

    void Awake()
    {
        if (penaltyIcon != null)
            penaltyIcon.SetActive(false);

        if (penaltyMarkers != null)
        {
            for (int i = 0; i < penaltyMarkers.Length; i++)
            {
                Graphic[] gfxs = penaltyMarkers[i].GetComponentsInChildren<Graphic>(true);
                penaltiesGraphics.Add(i, new List<Graphic>(gfxs));
            }
        }
        PenaltiesAmount = lastPenaltyCount;

        if (GameplayManager.Instance != null)
        {
            // If the config is already loaded the handler runs now; otherwise it waits for the
            // event, and the handler unsubscribes itself so it runs only once.
            if(GameplayManager.Instance.LevelConfigLoaded)
                OnLevelConfigChanged();
            else
                GameplayManager.Instance.OnLevelConfigChanged += OnLevelConfigChanged;
        }


    }

    private void OnLevelConfigChanged()
    {
        bool penaltySpeedModeOn = GameplayManager.Instance.LevelConfig.Rule.PenaltySpeedModeOn;
        if (penaltySpeedModeOn)
        {
            if (repairText != null)
                repairText.text = TranslationManager.Instance.Get("penalty_slow", string.Empty, "PENALTY ! You are slowed down");

            if (penaltyMarkers != null)
                foreach (var go in penaltyMarkers)
                    go.SetActive(false);
        }

        GameplayManager.Instance.OnLevelConfigChanged -= OnLevelConfigChanged;
    }

    void OnEnable()
    {
        if(WarningSign != null)
            signImages = WarningSign.GetComponentsInChildren<Image>();
    }

    void Update()
    {
        if (visualRoot && visualRoot.activeSelf)
        {
            textBlinkTimer += Time.deltaTime * textBlinkSpeed;
            // The repair text shows while the sine is non-negative and the rule text while it is
            // negative, so at textBlinkSpeed 1 each stays about π ≈ 3.1 seconds.
            float val = Mathf.Sin(textBlinkTimer);

            if (repairText)
                repairText.gameObject.SetActive(val >= 0);
            if (ruleText)
                ruleText.gameObject.SetActive(val < 0);
        }

		if (m_bumpTween != null && !m_bumpTween.Update())
			m_bumpTween = null;

        if (moveTween != null && !moveTween.Update())
            moveTween = null;

        if (scaleTween != null && !scaleTween.Update())
            scaleTween = null;

        // A false result from Update drops the tween; a finished fade also hides the warning sign.
        if (fadeTween != null && !fadeTween.Update())
        {
            fadeTween = null;
            WarningSign.SetActive(false);
        }


    }

    void SetAlpha(float alpha)
    {
        if (signImages != null)
            for (int i = 0; i < signImages.Length; i++)
            {
                Image img = signImages[i];
                if (img == null)
                    continue;

                Color c = img.color;
                c.a = alpha;
                img.color = c;
            }
    }

    public void TurnOn()
    {
        if (visualRoot)
            visualRoot.SetActive(true);
    }

    public void TurnOff()
    {
        if (visualRoot)
            visualRoot.SetActive(false);
    }

    /// <summary>
    /// Checks activeSelf, so it reports on even when a parent object hides the panel.
    /// </summary>
    public bool IsOn
    {
        get
        {
            if (visualRoot && visualRoot.activeSelf)
                return true;

            return false;
        }
    }

    public string RuleNumber
    {
        set
        {
            if (ruleNumberText)
                ruleNumberText.text = value;

            if (ruleText)
            {
                // "18.2" becomes key "penalty_18_2"; a key missing from the translations leaves
                // the rule text empty.
                string key = "penalty_" + value.Replace(".", "_");
                ruleText.text = string.Empty;

                if (TranslationManager.Instance.ContainsKey(key))
                    ruleText.text = TranslationManager.Instance.Get(key, string.Empty, string.Empty);
            }
        }
    }

    public int CountdownValue
    {
        set
        {
            if (countdownText)
                countdownText.text = value.ToString();

            if (countdownFillImage)
                countdownFillImage.fillAmount = Mathf.Clamp(value / 60f, 0, 1f);
        }
    }

    public int PenaltiesAmount
    {
        set
        {
            // Only a change repaints the markers, and only an increase shows the warning sign.
            if (lastPenaltyCount != value)
            {
                
                foreach (var kv in penaltiesGraphics)
                {
                    float a =  toggleAlphas.x;
                    // Marker i is lit when value is at least i+1; with value 2, markers 0 and 1
                    // get toggleAlphas.y and the rest toggleAlphas.x.
                    if(value >= kv.Key + 1)
                        a = toggleAlphas.y;

                    foreach (MaskableGraphic g in kv.Value)
                    {
                        Color c = g.color;
                        c.a = a;
                        g.color = c;
                    }
                }

                if (value > lastPenaltyCount)
                {
                    ShowWarningSign();
                }
                lastPenaltyCount = value;
            }
        }
    }

    void ShowWarningSign()
    {

    }
}
