/*
 * Loops the object's local scale between two Setup targets. Each leg is a Tween from the other
 * leg's scale, and when one leg's tween reports completion, Update builds the other leg and
 * advances it in the same frame. OnEnable always restarts with the forth leg from m_back.Scale.
 */
using System;
using UnityEngine;

public class ScaleBackAndForth : MonoBehaviour
{
    /// <summary>
    /// One leg of the loop: target scale, duration in seconds, easing and the delay before it
    /// moves.
    /// </summary>
    [Serializable]
    public class Setup
    {
        public Vector3 Scale = Vector3.one;
        public float TimeS = 2f;
        public Transitions.Type TransitionType = default;
        public float DelayS = 0f;
    }

    [SerializeField] private Setup m_forth = default;
    [SerializeField] private Setup m_back = default;

    private Tween m_tweenForth = null;
    private Tween m_tweenBack = null;

    private void OnEnable ()
    {
        _Forth();
    }
	
	private void Update ()
    {
        if(m_tweenForth != null)
        {
            if(m_tweenForth.Update())
            {
                return;
            }

            _Back();
            m_tweenBack.Update();

            return;
        }

        if(m_tweenBack != null)
        {
            if(m_tweenBack.Update())
            {
                return;
            }

            _Forth();
            m_tweenForth.Update();

            return;
        }
	}

    // private methods
    private void _Forth()
    {
        m_tweenBack = null;
        m_tweenForth = new Tween(this);
        // The last argument tells the Tween whether the object has a RectTransform.
        m_tweenForth.TweenScale(m_back.Scale, m_forth.Scale, m_forth.TransitionType, m_forth.TimeS, m_forth.DelayS, GetComponent<RectTransform>() != null);

        // Snaps to the leg's starting scale so the leg begins exactly at the other target.
        transform.localScale = m_back.Scale;
    }

    private void _Back()
    {
        m_tweenForth = null;
        m_tweenBack = new Tween(this);
        m_tweenBack.TweenScale(m_forth.Scale, m_back.Scale, m_back.TransitionType, m_back.TimeS, m_back.DelayS, GetComponent<RectTransform>() != null);

        transform.localScale = m_forth.Scale;
    }

}
