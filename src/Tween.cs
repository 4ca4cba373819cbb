/*
 * Drives one animation at a time on a GameObject: position, scale, Euler rotation, renderer or
 * canvas alpha, or an arbitrary float callback. A Tween* setup method records the start and end
 * values, duration, delay and transition name, and raises the flag for its kind of tween. The
 * caller then invokes Update once per frame. Update burns off the delay, advances time by
 * Time.deltaTime, eases the linear fraction through Transitions.getTransition and writes the
 * interpolated value. AdvanceTo and AdvanceToFinish jump along the timeline and call Update
 * themselves. When time reaches the duration, _finish marks the tween done and raises
 * SignalOnFinished.
 */
using UnityEngine;
using Company.GlobalCode;

public class Tween
{
    //-------------------------------------------------------------
    [System.Serializable]
    public struct Setup
    {
        public Transitions.Type TransitionType;
        public float TimeS;
        public float DelayS;
    }

    //-------------------------------------------------------------
    public delegate void     SignalOnFinishedHandler(Tween tween);
    /// <summary>
    /// Raised by _finish each time the tween completes. It is not cleared there, so handlers stay
    /// subscribed across restarts.
    /// </summary>
    public event SignalOnFinishedHandler SignalOnFinished;

    public delegate void     SignalOnStartedHandler(Tween tween);
    /// <summary>
    /// Raised at most once per subscription: Update invokes it on the first timed frame and then
    /// sets it to null, so it must be resubscribed for each run.
    /// </summary>
    public event SignalOnStartedHandler SignalOnStarted;

    public GameObject        gameObject
    { 
        get => m_ref;
    }
    
    /// <summary>
    /// Setup methods set this to false, and _finish and Destroy set it to true. While it is true,
    /// Update does nothing.
    /// </summary>
    public bool              IsFinished;
    /// <summary>
    /// In this class it is set true only when a delay runs out or by AdvanceTo. It is set false by
    /// _finish, Destroy and AdvanceTo at zero.
    /// </summary>
    public bool              IsStarted;
    /// <summary>
    /// Eased progress after the transition curve; it reads 1 once the tween is finished.
    /// </summary>
    public float             Percent
    { 
        get => IsFinished ? 1 : m_percent; 
    }
    /// <summary>
    /// Linear time fraction before easing; it also reads 1 once the tween is finished.
    /// </summary>
    public float             RegularPercent
    { 
        get => IsFinished ? 1 : m_regularPercent; 
    }
    public float             Delay
    { 
        get => m_delayTime; 
    }


    //-------------------------------------------------------------
    GameObject               m_ref;
    /// <summary>
    /// When this is non-null, position, scale and rotation are written through the RectTransform,
    /// using anchoredPosition for position. _finish clears it.
    /// </summary>
    RectTransform            m_rectTransform;

    /// <summary>
    /// Transition name passed to Transitions.getTransition. The enum overloads pass the enum's
    /// ToString().
    /// </summary>
    string                   m_transition;
    Vector3                  m_from = Vector3.zero;
    Vector3                  m_to = Vector3.zero;

    /// <summary>
    /// Kind flags: each setup that runs to its end sets exactly one of these five to true and the
    /// rest to false, and Update dispatches on them.
    /// </summary>
    bool                     m_isPosition;
    bool                     m_isScale;
    bool                     m_isAlpha;
    bool                     m_isRotation;
    bool                     m_isFuncf;
    /// <summary>
    /// For rotations, this lets Update also try the end angle shifted by -360 and +360 degrees on
    /// each axis and keep the smallest difference.
    /// </summary>
    bool                     m_shouldLookForShorter;

    /// <summary>
    /// Callback and float endpoints for function tweens. Renderer alpha tweens also use m_fromf and
    /// m_tof.
    /// </summary>
    System.Action<float>     m_funcf;
    float                    m_fromf;
    float                    m_tof;

    /// <summary>
    /// Elapsed, total and remaining-delay times, in seconds. m_currTime is clamped to m_maxTime.
    /// </summary>
    float                    m_currTime;
    float                    m_maxTime;
    float                    m_delayTime;

    float                    m_percent = 0;
    float                    m_regularPercent = 0;

    //-------------------------------------------------------------
    public Tween(
        GameObject refObj
    )
    {
        m_ref = refObj;
    }
    
    //-------------------------------------------------------------
    public Tween(
        MonoBehaviour component
    )
    {
        // Stores only the component's GameObject, so this behaves the same as the GameObject
        // constructor.
        m_ref = component.gameObject;
    }

    //-------------------------------------------------------------
    public virtual void Destroy()
    {
        // Clearing the handlers and the reference and marking the tween finished makes Update
        // return false at once from then on.
        SignalOnFinished = null;
        SignalOnStarted = null;
        m_ref = null;
        m_rectTransform = null;
        IsFinished = true;
        IsStarted = false;
    }

    //-------------------------------------------------------------
    public void TweenPos(
        Vector3                 to,
        Transitions.Type        transition,
        float                   time,
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        TweenPos(to, transition.ToString(), time, delayTime, isRectTransform);
    }

    //-------------------------------------------------------------
    public void TweenPos(
        Vector3                 from,
        Vector3                 to,
        Transitions.Type        transition,
        float                   time,
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        TweenPos(from, to, transition.ToString(), time, delayTime, isRectTransform);
    }

    //-------------------------------------------------------------
    public void TweenPos(
        Vector3                 to,
        string                  transition,
        float                   time,
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        // The RectTransform is looked up only when asked for. If it is missing, the error is
        // logged and m_rectTransform stays null, so the position is read and written through
        // transform.localPosition.
        if(isRectTransform)
        {
            m_rectTransform = m_ref.GetComponent<RectTransform>();
            
            if(m_rectTransform == null)
            {
                Debug.LogError("Can't get the rect transform from " + m_ref + " to tween the position");
            }
        }

        m_transition = transition;
        
        // The start value is read from the current position. The RectTransform path sets z to 0
        // because anchoredPosition is two-dimensional.
        m_from = (m_rectTransform != null) ? 
            new Vector3(m_rectTransform.anchoredPosition.x, m_rectTransform.anchoredPosition.y, 0) : 
                m_ref.transform.localPosition;
        
        m_to = to;
        // Resetting m_currTime to 0 is what lets Update fire SignalOnStarted on the next timed
        // frame.
        m_currTime = 0;
        m_maxTime = time;
        m_delayTime = delayTime;
        
        m_isPosition = true;
        m_isScale = false;
        m_isAlpha = false;
        m_isRotation = false;
        
        IsFinished = false;
        m_isFuncf = false;
        m_percent = 0;
    }

    //-------------------------------------------------------------
    public void TweenPos(
        Vector3                 from,
        Vector3                 to, 
        string                  transition, 
        float                   time, 
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        if(isRectTransform)
        {
            m_rectTransform = m_ref.GetComponent<RectTransform>();
            
            if(m_rectTransform == null)
            {
                Debug.LogError("Can't get the rect transform from " + m_ref + " to tween the position");
            }
        }

        m_transition = transition;
        m_from = from;
        m_to = to;
        m_currTime = 0;
        m_maxTime = time;
        m_delayTime = delayTime;
        
        m_isPosition = true;
        m_isScale = false;
        m_isAlpha = false;
        m_isRotation = false;
        
        IsFinished = false;
        m_isFuncf = false;
        
        m_percent = 0;

        // Unlike the to-only overload, this one snaps the object to the start value at once,
        // before any delay elapses. Assigning to anchoredPosition keeps only x and y.
        if(m_rectTransform != null)
        {
            m_rectTransform.anchoredPosition = from;
        }
        else
        {
            m_ref.transform.localPosition = from;
        }
    }

    //-------------------------------------------------------------
    public void TweenScale(
        Vector3                 from, 
        Vector3                 to, 
        Transitions.Type        transition, 
        float                   time, 
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        TweenScale(from, to, transition.ToString(), time, delayTime, isRectTransform);
    }

    //-------------------------------------------------------------
    public void TweenScale(
        Vector3                 to,
        Transitions.Type        transition,
        float                   time,
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        TweenScale(to, transition.ToString(), time, delayTime, isRectTransform);
    }

    //-------------------------------------------------------------
    public void TweenScale(
        Vector3                 to,
        string                  transition,
        float                   time,
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        if(isRectTransform)
        {
            m_rectTransform = m_ref.GetComponent<RectTransform>();
            
            if(m_rectTransform == null)
            {
                Debug.LogError("Can't get the rect transform from " + m_ref + " to tween the scale");
            }
        }

        // Captures the current scale as the start value and delegates. A RectTransform found above
        // is already non-null there, so the delegate does not look it up again.
        TweenScale((m_rectTransform != null) ? m_rectTransform.localScale : m_ref.transform.localScale, to, transition, time, delayTime, isRectTransform);
    }

    //-------------------------------------------------------------
    public void TweenScale(
        Vector3                 from, 
        Vector3                 to, 
        string                  transition, 
        float                   time, 
        float                   delayTime = 0f,
        bool                    isRectTransform = false
    )
    {
        // The lookup is skipped when the to-only overload or an earlier setup has already found
        // the RectTransform.
        if((isRectTransform) && (m_rectTransform == null))
        {
            m_rectTransform = m_ref.GetComponent<RectTransform>();
            
            if(m_rectTransform == null)
            {
                Debug.LogError("Can't get the rect transform from " + m_ref + " to tween the scale");
            }
        }

        m_transition = transition;
        m_from = from;
        m_to = to;
        m_currTime = 0;
        m_maxTime = time;
        m_delayTime = delayTime;
        
        m_isPosition = false;
        m_isScale = true;
        m_isAlpha = false;
        m_isRotation = false;
        
        IsFinished = false;
        m_isFuncf = false;
        
        m_percent = 0;
    }

    //-------------------------------------------------------------
    public void TweenAlpha(
        float                   to, 
        string                  transition, 
        float                   time, 
        float                   delayTime = 0f
    )
    {
        // Any object with a RectTransform is treated as UI. Its alpha is tweened through a
        // CanvasGroup as a function tween, starting from the group's current alpha.
        m_rectTransform = m_ref.GetComponent<RectTransform>();

        if (m_rectTransform != null)
        {
            TweenFunctionFloat(_SetCanvasAlpha, _TargetCanvasGroup.alpha, to, transition, time, delayTime);
            return;
        }

        // Otherwise the tween targets every Renderer on the object and its children. With none, it
        // logs and returns, leaving the previous tween state untouched.
        Renderer[] renderers = m_ref.GetComponentsInChildren<Renderer>();
        if (renderers == null || renderers.Length == 0)
        {
            Debug.LogError("[TweenAlpha] The passed reference has no renderer");
            return;
        }
        
        m_transition = transition;
        // The start alpha is taken from the first renderer's material only, although Update writes
        // the alpha to all of them.
        m_fromf = renderers[0].material.color.a;
        m_tof = to;
        m_currTime = 0;
        m_maxTime = time;
        m_delayTime = delayTime;
        
        m_isPosition = false;
        m_isScale = false;
        m_isAlpha = true;
        m_isRotation = false;
        
        IsFinished = false;
        m_isFuncf = false;
        
        m_percent = 0;
    }

    //-------------------------------------------------------------
    CanvasGroup _TargetCanvasGroup
    {
        // Returns null whenever m_rectTransform is null, so after _finish clears it,
        // _SetCanvasAlpha writes nothing. The final alpha is still applied, because Update calls
        // the callback before it calls _finish.
        get
        {
            if (m_ref == null) return null;
            if (m_rectTransform == null) return null;
            if (m_targetCanvasGroup == null) m_targetCanvasGroup = m_ref.GetOrAddComponent<CanvasGroup>(); 
            return m_targetCanvasGroup;
        }
    }
    CanvasGroup m_targetCanvasGroup;

    //-------------------------------------------------------------
    public void TweenRotation(
        Vector3                 from, 
        Vector3                 to, 
        Transitions.Type        transition, 
        float                   time, 
        float                   delayTime = 0f,
        bool                    isRectTransform = false,
        bool                    shouldLookForShorter = false
    )
    {
        TweenRotation(from, to, transition.ToString(), time, delayTime, isRectTransform, shouldLookForShorter);
    }

    //-------------------------------------------------------------
    public void TweenRotation(
        Vector3                 to, 
        Transitions.Type        transition, 
        float                   time, 
        float                   delayTime = 0f,
        bool                    isRectTransform = false,
        bool                    shouldLookForShorter = false
    )
    {
        TweenRotation(to, transition.ToString(), time, delayTime, isRectTransform, shouldLookForShorter);
    }

    //-------------------------------------------------------------
    public void TweenRotation(
        Vector3                 from, 
        Vector3                 to, 
        string                  transition, 
        float                   time, 
        float                   delayTime = 0f,
        bool                    isRectTransform = false,
        bool                    shouldLookForShorter = false
    )
    {
        if(isRectTransform)
        {
            m_rectTransform = m_ref.GetComponent<RectTransform>();
            
            if(m_rectTransform == null)
            {
                Debug.LogError("Can't get the rect transform from " + m_ref + " to tween the rotation");
            }
        }

        m_transition = transition;
        m_from = from;
        m_to = to;
        m_currTime = 0;
        m_maxTime = time;
        m_delayTime = delayTime;
        
        m_isPosition = false;
        m_isScale = false;
        m_isAlpha = false;
        m_isRotation = true;
        
        IsFinished = false;
        m_isFuncf = false;
        
        // Only rotation setups set this flag, and Update reads it only for rotations.
        m_shouldLookForShorter = shouldLookForShorter;
       
        m_percent = 0;
    }

    //-------------------------------------------------------------
    public void TweenRotation(
        Vector3                 to, 
        string                  transition, 
        float                   time, 
        float                   delayTime = 0f,
        bool                    isRectTransform = false,
        bool                    shouldLookForShorter = false
    )
    {
        if(isRectTransform)
        {
            m_rectTransform = m_ref.GetComponent<RectTransform>();
            
            if(m_rectTransform == null)
            {
                Debug.LogError("Can't get the rect transform from " + m_ref + " to tween the rotation");
            }
        }

        m_transition = transition;
       
        // Unity reports localEulerAngles in the 0 to 360 range. For example, a current angle of
        // 270 with a target of -90 gives a difference of -360, a full turn. The shorter-path
        // search turns this into 0.
        m_from = (m_rectTransform != null) ? m_rectTransform.localEulerAngles : m_ref.transform.localEulerAngles;  
        
        m_to = to;
        m_currTime = 0;
        m_maxTime = time;
        m_delayTime = delayTime;
        
        m_isPosition = false;
        m_isScale = false;
        m_isAlpha = false;
        m_isRotation = true;
        
        IsFinished = false;
        m_isFuncf = false;
        
        m_shouldLookForShorter = shouldLookForShorter;
        m_percent = 0;
    }

    //-------------------------------------------------------------
    public void TweenFunctionFloat(
        System.Action<float>        func, 
        float                       from, 
        float                       to, 
        Transitions.Type            transition, 
        float                       time, 
        float                       delayTime = 0f 
    )
    {
        TweenFunctionFloat(func, from, to, transition.ToString(), time, delayTime);
    }

    //-------------------------------------------------------------
    public void TweenFunctionFloat(
        System.Action<float>        func, 
        float                       from, 
        float                       to, 
        string                      transition, 
        float                       time, 
        float                       delayTime = 0f 
    )
    {
        // Only the callback and endpoints are stored, and nothing on the GameObject is touched.
        // Update still finishes the tween early if m_ref becomes null.
        m_transition = transition;
        m_fromf = from;
        m_tof = to;
        m_currTime = 0;
        m_maxTime = time;
        m_delayTime = delayTime;
        
        m_isPosition = false;
        m_isScale = false;
        m_isAlpha = false;
        m_isRotation = false;
        
        IsFinished = false;
        m_isFuncf = true;
        
        m_funcf = func;
        
        m_percent = 0;
    }

    //-------------------------------------------------------------
    public void AdvanceToFinish()
    {
        // Does nothing if the tween is already finished, was never set up, or has lost its object.
        if(IsFinished || ((!m_isPosition && !m_isScale && !m_isAlpha && !m_isRotation && !m_isFuncf) || (m_ref == null)))
            return;
        
        // With no delay and time at the end, the following Update adds one frame, clamps back to
        // m_maxTime, applies the final value and calls _finish.
        m_delayTime = 0;
        m_currTime = m_maxTime;

        m_percent = 1;
        m_regularPercent = 1;
        
        Update();
    }

    //-------------------------------------------------------------
    public void AdvanceTo(float percentage, float delay)
    {
        // A value of zero or below rewinds to the start with an optional fresh delay. The Update
        // call then either consumes one frame of that delay or applies the start plus one frame of
        // progress.
        if (percentage <= 0)
        {
            m_regularPercent = 0;
            m_delayTime = (delay > 0) ? delay : 0;
            
            IsFinished = false;
            IsStarted = false;
            m_currTime = 0;

            Update();
            return;
        }
        // A value of one or above is handled as a jump to the end.
        if (percentage >= 1)
        {
            AdvanceToFinish();
            return;
        }

        m_regularPercent = percentage;
        m_delayTime = 0;
        
        IsFinished = false;
        IsStarted = true;
        
        // Update then adds Time.deltaTime. With m_maxTime 2 and percentage 0.5, m_currTime becomes
        // 1, and after a 0.016 second frame it ends at 1.016, so RegularPercent reads 0.508.
        m_currTime = m_maxTime * percentage;

        Update();
    }
    
    //-------------------------------------------------------------
    public bool Update()
    {
        // Returns false when the tween is finished or was never set up, and true while it is still
        // running.
        if(IsFinished || (!m_isPosition && !m_isScale && !m_isAlpha && !m_isRotation && !m_isFuncf))
            return false;
        
        // A destroyed target finishes the tween, which still raises SignalOnFinished.
        if(m_ref == null)
        {
            _finish();
            return false;
        }
        
        // The delay is reduced by the frame time. The frame on which it runs out goes on to
        // advance the tween by the full Time.deltaTime, not just the leftover.
        if(m_delayTime > 0.0f)
        {
            m_delayTime -= Time.deltaTime;
            
            if(m_delayTime > 0.0f)
                return true;
            else
                IsStarted = true;
        }

        // SignalOnStarted fires only while time is still zero, so AdvanceTo to a midpoint never
        // fires it.
        if (m_currTime == 0)
        {
            if (SignalOnStarted != null)
            {
                SignalOnStarted(this);
                SignalOnStarted = null;
            }
        }
        
        m_currTime += Time.deltaTime;
        
        // Clamping makes the last frame land exactly on m_maxTime, which the equality test at the
        // end relies on.
        if(m_currTime > m_maxTime)
            m_currTime = m_maxTime;

        // calculate the percentage of this tween, according to the time
        float perc = (m_maxTime <= 0) ? 1f : m_currTime/m_maxTime;

        // save the regular (linear) percentage
        m_regularPercent = perc;

        // calculate the percent, according to the transition type ie: bounce, cube, fast, elastic, etc
        perc = Transitions.getTransition(m_transition, perc);
        m_percent = perc;

        // Function tweens use the eased m_percent. For example, from 0 to 1 with eased progress
        // 0.25, the callback receives 0.25.
        if(m_isFuncf)
        {
            if(m_funcf != null)
                m_funcf(m_fromf + (m_tof - m_fromf) * m_percent);
        }
        else if(m_isPosition || m_isScale || m_isRotation)
        {
            // Each axis is interpolated from its own difference, so rotation is a per-axis Euler
            // interpolation.
            float xDiff = m_to.x - m_from.x;
            float yDiff = m_to.y - m_from.y;
            float zDiff = m_to.z - m_from.z;
            
            if(m_isRotation && m_shouldLookForShorter)
            {
                // The loop runs twice, with i at -360 and then 360. For example, from y 350 to 10
                // the direct difference is -340, but 10 + 360 - 350 gives 20, so the object turns
                // 20 degrees forward.
                for(float i = -360.0f; i <= 360.0f; i += 720.0f)
                {
                    float yWrappedDiff = m_to.y + i - m_from.y;
                    if(Mathf.Abs(yDiff) > Mathf.Abs(yWrappedDiff))
                        yDiff = yWrappedDiff;
                    
                    float zWrappedDiff = m_to.z + i - m_from.z;
                    if(Mathf.Abs(zDiff) > Mathf.Abs(zWrappedDiff))
                        zDiff = zWrappedDiff;
                        
                    float xWrappedDiff = m_to.x + i - m_from.x;
                    if(Mathf.Abs(xDiff) > Mathf.Abs(xWrappedDiff))
                        xDiff = xWrappedDiff;
                }
            }
            
            Vector3 v = new Vector3(m_from.x + xDiff * perc, m_from.y + yDiff * perc, m_from.z + zDiff * perc);
            
            if(m_isPosition)
            {
                if(m_rectTransform != null)
                {
                    m_rectTransform.anchoredPosition = v;
                }
                else
                {
                    m_ref.transform.localPosition = v;
                }
            }
            else if(m_isScale)
            {
                if(m_rectTransform != null)
                {
                    m_rectTransform.localScale = v;
                }
                else
                {
                    m_ref.transform.localScale = v;
                }
            }
            else if(m_isRotation)
            {
                if(m_rectTransform != null)
                {
                    m_rectTransform.localEulerAngles = v;
                }
                else
                {
                    m_ref.transform.localEulerAngles = v;
                }
            }
        }
        else
        {
            // Renderers are fetched again every frame, so children added mid-tween are included,
            // and all of them receive the same alpha.
            Renderer[] renderers = m_ref.GetComponentsInChildren<Renderer>();
            int validCount       = ((renderers != null) ? renderers.Length : 0);
            
            float value = m_fromf + (m_tof - m_fromf) * perc;
            
            for (int i = 0; i < validCount; i++)
            {
                Renderer currentRenderer;

                if ((currentRenderer = renderers[i]) == null)
                    continue;
                // Only materials that have _Color are changed. Renderers lacking it are skipped.
                if (currentRenderer.material == null || !currentRenderer.material.HasProperty("_Color"))
                    continue;

                // Only alpha changes; the material's RGB is written back as it was read.
                Color color   = currentRenderer.material.color;
                color.a       = value;

                currentRenderer.material.color = color;
            }
        }
    
        // After _finish, IsFinished is normally true and false is returned. It returns true only
        // when a SignalOnFinished handler has started a new tween on this instance by calling a
        // setup method.
        if(m_currTime == m_maxTime)
        {
            _finish();
            return !IsFinished;
        }
        
        return true;
    }

    //-------------------------------------------------------------
    void _finish()
    {
        // Snaps the progress values to their end state so that Percent and RegularPercent read 1.
        // When m_ref was null, this happens without any final value being written to the object.
        IsStarted = false;
        IsFinished = true;
        // Because this is cleared, a later setup must look the RectTransform up again, with
        // isRectTransform true, to write through it.
        m_rectTransform = null;
        
        m_delayTime = 0;
        m_currTime = m_maxTime;
        
        m_percent = 1;
        m_regularPercent = 1;
        
        if (SignalOnFinished != null)
        {
            SignalOnFinished(this);
        }
    }

    //-------------------------------------------------------------
    void _SetCanvasAlpha(float alpha)
    {
        if(_TargetCanvasGroup != null)
        {
            _TargetCanvasGroup.alpha = alpha;
        }
    }
}
