/*
 * After each Play, moves this object's local position along m_extent on a sine wave for
 * m_animTimeS seconds, then puts it back at the start position; Play can also make the handheld
 * vibrate.
 */
using UnityEngine;

public class Shake : MonoBehaviour
{
	private Transform _Transform
	{
		get
		{
			// The start position is captured on first access, which Start triggers through Stop,
			// so later moves of the object are not picked up.
			if (this.m_transform == null)
			{
				this.m_transform = base.transform;
				this.m_startPosition = this.m_transform.localPosition;
			}
			return this.m_transform;
		}
	}

	private void Start()
	{
		this.Stop();
	}

	private void OnDisable()
	{
		this.Stop();
	}

	private void Update()
	{
		if (!this.m_isPlaying)
		{
			return;
		}
		this.m_remainingTimeS -= Time.deltaTime;
		if (this.m_remainingTimeS <= 0f)
		{
			this.m_extentMultiplier = 1f;
			this.m_remainingTimeS = this.m_animTimeS;
			this.m_adv = 0f;
			this.m_isPlaying = false;
			this._Transform.localPosition = this.m_startPosition;
			return;
		}
		this.m_adv += Time.deltaTime * this.m_speed;
		// m_speed is in radians per second: a speed of 20 after 0.05 s gives adv 1, and sin 1 ≈
		// 0.84 of the extent.
		this._Transform.localPosition = this.m_startPosition + this.m_extent * this.m_extentMultiplier * Mathf.Sin(this.m_adv);
	}

	public void Play(float extentMultiplier = 1f)
	{
		this.m_extentMultiplier = extentMultiplier;
		if (this.m_canVibrate)
		{
			Handheld.Vibrate();
		}
		// Calling Play while already playing restarts the timer and changes the multiplier but
		// keeps the current phase.
		this.m_remainingTimeS = this.m_animTimeS;
		if (this.m_isPlaying)
		{
			return;
		}
		this.m_isPlaying = true;
	}

	public void Stop()
	{
		this.m_isPlaying = false;
		this.m_remainingTimeS = this.m_animTimeS;
		this.m_adv = 0f;
		this._Transform.localPosition = this.m_startPosition;
	}

	[SerializeField]
	private float m_speed;

	[SerializeField]
	private Vector3 m_extent = Vector3.zero;

	[SerializeField]
	private float m_animTimeS = 1f;

	private float m_extentMultiplier = 1f;

	private float m_adv;

	private Transform m_transform;

	private float m_remainingTimeS;

	[SerializeField]
	private bool m_isPlaying;

	[SerializeField]
	private bool m_canVibrate;

	private Vector3 m_startPosition;
}
