/*
 * Animates an XP bar whose fill follows a percentage, with each whole unit counting as one level.
 * Update moves currentPercentage toward targetPercentage by increaseStep each frame and raises
 * OnLevelVisualUpdate when the integer part rises. Gains arrive in chunks: AddChunkedPercentage
 * asks the magnet helper to send pieces, and each finished piece adds its weight to the target
 * through OnMagnetCollisionDone. SetHardPercentage jumps straight to a value.
 */
using System;
using UnityEngine;

using UnityEngine.UI;


public class XPSliderHelper : MonoBehaviour 
{
    [SerializeField]Image xpImage;
    [SerializeField] Vector2 xpImageRange = new Vector2(0.0f, 0.0f); // Min, Max width

    [SerializeField]float increaseStep = 0.02f;
    [SerializeField]
    public MagnetHelper xpMagnet;

    [SerializeField]
    [Header("How many chunks for a full bar?")]
    public float xpMagnetPercentageRatio = 15.0f;
    [SerializeField]
    [Header("Min/max chunks")]
    public Vector2 xpMagnetRange = new Vector2(1.0f, 20.0f);
    public Action<int> OnLevelVisualUpdate;

    /// <summary>
    /// -1 means not yet set; SetWidth ignores negative values, so nothing is drawn until a
    /// non-negative value arrives.
    /// </summary>
    float currentPercentage = -1;
    float targetPercentage = 0;

    void Awake()
    {
        if (xpMagnet != null)
            xpMagnet.OnMagnetCollisionDone += OnMagnetCollisionDone;
    }
    
    void OnMagnetCollisionDone(MagnetableAttributes attributes)
    {
        if (attributes.weight > 0)
        {
            // A target of 0 or less is first raised to the shown value so gains stack on it; for
            // example, current 2.4 with a chunk of 0.05 gives a target of 2.45.
            if(targetPercentage <= 0)
                targetPercentage = currentPercentage;
            targetPercentage += attributes.weight;
        }
    }
    public void SetRandomPercentage()
    {
        float ratio = UnityEngine.Random.Range(0.1f, 0.3f);
        AddChunkedPercentage(ratio, Singleton<GameSparksManager>.Instance.playerDetails.XP.level);
    }

    public void AddChunkedPercentage(float additionalPercentage, int level = 1)
    {
        if (xpMagnet != null)
        {
            // Example: a gain of 0.1 with ratio 15 at level 3 gives ceil(1.5) × 3 = 6 chunks of
            // about 0.0167 each; the count is then clamped to xpMagnetRange.
            int chunkNbr = Mathf.CeilToInt(additionalPercentage * this.xpMagnetPercentageRatio) * level;
            chunkNbr = Mathf.Min(chunkNbr, (int)this.xpMagnetRange.y);
            chunkNbr = Mathf.Max(chunkNbr, (int)this.xpMagnetRange.x);
            this.xpMagnet.Activate(chunkNbr, additionalPercentage / (float)chunkNbr);
        }
    }

    public void SetHardPercentage(float percentage)
    {
        SetWidth(percentage);
        currentPercentage = percentage;
        targetPercentage = currentPercentage;
    }

    void SetWidth(float percentage)
    {
        if (percentage >=0)
        {
            // Only the fraction is drawn: 2.3 fills 0.3 of the range, and exact multiples such as
            // 1.0 or 2.0 show an empty bar.
            if (percentage > 1f)
                percentage %= 1f;

            if (percentage == 1f)
                percentage = 0f;

            float newWidth = Mathf.Lerp(xpImageRange.x, xpImageRange.y, percentage);
            xpImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        }
    }
    
    void Update()
    {
        if (!Mathf.Approximately(currentPercentage, targetPercentage))
        {
            float prev = currentPercentage;
            // increaseStep is applied once per frame, with no deltaTime scaling.
            currentPercentage = Mathf.MoveTowards(currentPercentage, targetPercentage, increaseStep);
            SetWidth(currentPercentage);

            // Example: a step from 1.98 to 2.0 moves the floor from 1 to 2, so the callback
            // receives 2; a jump across several levels fires once, with the final level.
            if (Mathf.FloorToInt(prev) < Mathf.FloorToInt(currentPercentage))
            {
                if(this.OnLevelVisualUpdate!=null)
                    this.OnLevelVisualUpdate(Mathf.FloorToInt(currentPercentage));
            }
        }
    }
}
