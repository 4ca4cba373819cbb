using System;
using UnityEngine;

/// <summary>
/// Easing curves used by Tween and the UI animations. Every curve maps 0 to 0 and 1 to 1; back,
/// elastic and bounce curves leave the 0..1 range on the way, and values of t outside 0..1 are
/// extrapolated rather than clamped.
/// </summary>
public static class Transitions
{
	/// <summary>
	/// linear is 0, so a serialized field left unset is linear. Tween stores the name of the
	/// member, so members must not be renamed.
	/// </summary>
	public enum Type
	{
		linear,
		easeIn,
		easeOut,
		easeInOut,
		easeOutIn,
		smoothStep,
		easeOutCubic,
		easeInBack,
		easeOutElastic,
		easeInOutElastic,
		easeOutBounce
	}

	private const float BackOvershoot = 1.70158f;
	private const float ElasticPeriod = 0.3f;

	/// <summary>
	/// An unknown or empty name falls back to linear.
	/// </summary>
	public static float getTransition(string typeName, float t)
	{
		Type type;
		if (string.IsNullOrEmpty(typeName) || !Enum.TryParse<Type>(typeName, out type))
		{
			type = Type.linear;
		}
		return getTransition(type, t);
	}

	public static float getTransition(Type type, float t)
	{
		switch (type)
		{
			case Type.easeIn:
				return t * t;
			case Type.easeOut:
				return t * (2f - t);
			case Type.easeInOut:
				return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case Type.easeOutIn:
				// Fast at both ends and slow through the middle: ease out to one half, then ease in.
				return t < 0.5f ? 0.5f * getTransition(Type.easeOut, 2f * t) : 0.5f + 0.5f * getTransition(Type.easeIn, 2f * t - 1f);
			case Type.smoothStep:
				return t * t * (3f - 2f * t);
			case Type.easeOutCubic:
				{
					float u = 1f - t;
					return 1f - u * u * u;
				}
			case Type.easeInBack:
				return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
			case Type.easeOutElastic:
				return _EaseOutElastic(t);
			case Type.easeInOutElastic:
				return _EaseInOutElastic(t);
			case Type.easeOutBounce:
				return _EaseOutBounce(t);
			default:
				return t;
		}
	}

	private static float _EaseOutElastic(float t)
	{
		if (t <= 0f || t == 1f)
		{
			return t;
		}
		// Decays 2^-10t around 1 with a 0.3 period, e.g. about 1.37 at t = 0.075.
		return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - ElasticPeriod / 4f) * (2f * Mathf.PI) / ElasticPeriod) + 1f;
	}

	private static float _EaseInOutElastic(float t)
	{
		if (t <= 0f || t == 1f)
		{
			return t;
		}
		float period = ElasticPeriod * 1.5f;
		float shift = period / 4f;
		float u = 2f * t - 1f;
		if (u < 0f)
		{
			return -0.5f * Mathf.Pow(2f, 10f * u) * Mathf.Sin((u - shift) * (2f * Mathf.PI) / period);
		}
		return 0.5f * Mathf.Pow(2f, -10f * u) * Mathf.Sin((u - shift) * (2f * Mathf.PI) / period) + 1f;
	}

	private static float _EaseOutBounce(float t)
	{
		// Four parabolic arcs, each landing on 1, with heights 1, 0.25, 0.0625 and 0.015625 below it.
		const float n = 7.5625f;
		const float d = 2.75f;
		if (t < 1f / d)
		{
			return n * t * t;
		}
		if (t < 2f / d)
		{
			t -= 1.5f / d;
			return n * t * t + 0.75f;
		}
		if (t < 2.5f / d)
		{
			t -= 2.25f / d;
			return n * t * t + 0.9375f;
		}
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}
}
