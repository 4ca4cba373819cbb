/*
 * Shows a value as a row of dots colored along a gradient and animates the row toward a target.
 * Play sizes the row, cloning the first dot as needed. It then either runs a tween whose float
 * drives _UpdateDotsAnim or, with no animation time, fills every dot at once in a coroutine.
 * m_currentValue counts the filled dots, and the optional extra state marks the last dot once the
 * target is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MarinaGaugeDots : MonoBehaviour
{
    [SerializeField]
    Color m_startColor;

    [SerializeField]
    Color m_endColor;

    [SerializeField]
    Color m_extraColor;

    [SerializeField]
    List<MarinaGaugeDot> m_dots = new List<MarinaGaugeDot>();

    [SerializeField]
    int m_maxValue = 10;

    [SerializeField]
    Transitions.Type m_transitionType = Transitions.Type.easeOut;

    [SerializeField]
    float m_animeTimeS = 0.8f;

    [SerializeField]
    float m_delayTimeS = 0.4f;

    int m_currentValue;
    int m_currentTargetValue;

    Tween m_tween;

    bool m_hasOneExtra;

    bool m_isPlaying;
    bool m_hasPushedAnimateAllAtOnce;

    void Awake()
    {
        if(!m_isPlaying)
        {
            // Starts as an empty gauge with reset dots unless a Play call already ran.
            Play(m_currentValue = 0, -1, true, m_hasOneExtra);
        }
    }

    void OnEnable()
    {
        if (m_hasPushedAnimateAllAtOnce)
        {
            // A coroutine cannot start on an inactive object, so Play flags the instant fill
            // instead and it runs here once the gauge is enabled.
            StartCoroutine(_AnimateAllDotsAtOnce(m_delayTimeS));
        }
    }

    void Update()
    {
        if (m_tween == null)
        {
            return;
        }
        
        // Once the tween ends, a forced update replays the last filled dot so its extra state
        // matches the final count.
        if(!m_tween.Update())
        {
            _UpdateDotsAnim(m_currentValue, true);
            m_tween = null;
        }
    }

    /// <summary>
    /// hasOneExtra adds one dot, clamped by the limit held before maxValue is applied. With a limit
    /// of 10, target 4 becomes 5 and dot 4 later gets the extra state. A positive maxValue replaces
    /// the limit, which never drops below 1.
    /// </summary>
    public void Play(int targetValue, int maxValue = -1, bool shouldResetAnim = false, bool hasOneExtra = false)
    {
        if(m_hasOneExtra = hasOneExtra)
        {
            targetValue = Mathf.Clamp(targetValue + 1, 0, m_maxValue);
        }

        m_currentTargetValue = targetValue;

        // Reset hides every dot and the loop reactivates only the first m_maxValue, so dots left
        // from a larger earlier limit stay hidden.
        Reset(shouldResetAnim);

        if(maxValue > 0)
        {
            m_maxValue = maxValue;
        }

        if(m_maxValue < 1)
        {
            m_maxValue = 1;
        }

        GameObject dotGO;
        MarinaGaugeDot dot;
        for (int i = 0; i < m_maxValue; i++)
        {
            if(i >= m_dots.Count)
            {
                // New dots are clones of the first one under its parent, so the list must start
                // with at least one dot.
                dotGO = Instantiate(m_dots[0].gameObject);
                dotGO.transform.SetParent(m_dots[0].transform.parent, false);
                dot = dotGO.GetComponent<MarinaGaugeDot>();
                m_dots.Add(dot);
                dot.Stop(true);
            }
            else
            {
                dotGO = m_dots[i].gameObject;
                dot = dotGO.GetComponent<MarinaGaugeDot>();
                if(shouldResetAnim)
                {
                    dot.Stop(true);
                }
            }

            dotGO.name = string.Format("Dot{0}", i);
            // Dot i takes the blend at (i + 1) / limit: with 10 dots the first sits 10% of the way
            // to the end color and the last is the end color.
            dot.SetColors(Color.Lerp(m_startColor, m_endColor, ((float)i + 1) / m_maxValue), m_extraColor);
            dotGO.SetActive(true);
        }

        if(m_currentValue > m_maxValue)
        {
            m_currentValue = m_maxValue;
        }

        m_isPlaying = true;

        // Cancels any instant fill still waiting from an earlier call.
        StopAllCoroutines();

        if (m_animeTimeS > 0)
        {
            m_tween = new Tween(gameObject);
            m_tween.TweenFunctionFloat(_UpdateDotsAnim, m_currentValue, targetValue, m_transitionType, m_animeTimeS, m_delayTimeS);
        }
        else
        {
            m_tween = null;
            m_currentValue = targetValue;
            if(!isActiveAndEnabled)
            {
                m_hasPushedAnimateAllAtOnce = true;
                return;
            }
            StartCoroutine(_AnimateAllDotsAtOnce(m_delayTimeS));
        }
    }

    public void Reset(bool shouldEmptyDots = false)
    {
        int totalNumDots = m_dots.Count;
        for (int i = 0; i < totalNumDots; i++)
        {
            m_dots[i].gameObject.SetActive(false);
            // Without emptying, each dot keeps its fill but loses the extra state, and
            // m_currentValue is kept so the next tween starts from it.
            if (shouldEmptyDots)
            {
                m_dots[i].Reset();
            }
            else
            {
                m_dots[i].Stop(false);
            }
        }

        if (shouldEmptyDots)
        {
            m_currentValue = 0;
        }

        m_isPlaying = false;
        m_hasPushedAnimateAllAtOnce = false;
    }

    /// <summary>
    /// Fills dots below m_currentValue with animation, marking the last one extra when enabled,
    /// empties the rest up to the limit and hides any beyond it.
    /// </summary>
    IEnumerator _AnimateAllDotsAtOnce(float delayS)
    {
        // If one extra and the number of dots is inactive while starting
        // change the last one with animation
        if (delayS > 0)
        {
            yield return new WaitForSeconds(delayS);
        }

        for (int i = 0; i < m_currentValue; i++)
        {
            m_dots[i].Play(true, true, m_hasOneExtra && (i == m_currentValue - 1));
        }

        for (int i = m_currentValue; i < m_maxValue; i++)
        {
            m_dots[i].Stop(true);
        }

        int totalNumDots = m_dots.Count;
        for (int i = m_maxValue; i < totalNumDots; i++)
        {
            m_dots[i].gameObject.SetActive(false);
        }
    }

    void _UpdateDotsAnim(float value)
    {
        _UpdateDotsAnim(value, false);
    }

    void _UpdateDotsAnim(float value, bool shouldForce)
    {
        // The tween float is floored and clamped to [0, limit]; 3.7 gives 3, meaning three filled
        // dots.
        int index = Mathf.Clamp(Mathf.FloorToInt(value), 0, m_maxValue);
        int dotIndex;
        // When the value has reached curren index
        if(index == m_currentValue)
        {
            if(shouldForce)
            {
                dotIndex = m_currentValue - 1;
                if (dotIndex >= 0 && dotIndex < m_maxValue)
                {
                    m_dots[dotIndex].Play(true, true, m_hasOneExtra && m_currentValue == m_currentTargetValue);
                }
            }
            return;
        }

        // If new anim is lower than current one
        if (index < m_currentValue)
        {
            // Going down, e.g. from 5 to a value of 2.4: dots 2 up to the limit are emptied, the
            // count becomes 2 and dot 1 replays its animation.
            dotIndex = index;

            // Then stop current index
            if (dotIndex >= 0)
            {
                for(; dotIndex < m_maxValue; dotIndex++)
                {
                    m_dots[dotIndex].Stop(true);
                }
            }

            // Set the new value
            m_currentValue = index;

            // And set the new current index
            dotIndex = index - 1;
            if (dotIndex >= 0 && dotIndex < m_maxValue)
            {
                m_dots[dotIndex].Play(true, true, m_hasOneExtra && m_currentValue == m_currentTargetValue);
            }
        }
        else// If the index is higher than current one
        {
            // Then set current index
            dotIndex = index - 2;
            // Going up, e.g. from 2 to a value of 5.3: dots 3 down to 0 fill without animation and
            // dot 4 animates. The extra state applies only when the new count equals the target.
            if (dotIndex < m_maxValue)
            {
                // This settles every dot below the newest one without animation, so a jump of several
                // steps in one frame leaves no gaps. Only the newest dot animates.
                for(; dotIndex >= 0; dotIndex--)
                {
                    m_dots[dotIndex].Play(true, false);
                }
            }

            // Set the new value
            m_currentValue = index;

            // And set the new current index
            dotIndex = index - 1;
            if (dotIndex >= 0 && dotIndex < m_maxValue)
            {
                m_dots[dotIndex].Play(true, true, m_hasOneExtra && m_currentValue == m_currentTargetValue);
            }
        }
    }
}
