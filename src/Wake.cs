/*
 * Drives a pair of wake meshes from this object's speed. Each Update turns a speed into a
 * scrolling texture offset and three target scale factors. Until OnSpeedUpdate is first called,
 * that speed comes from this transform's own displacement; after that it comes only from the
 * caller. FixedUpdate then shows or hides the pair, lifts either side that sits below ForcedY,
 * levels the pivot and applies the eased scale. animOffset and the wakeScale fields are the state
 * shared between the speed path and the per-frame methods.
 */
using System;
using UnityEngine;

public class Wake : MonoBehaviour
{
	private void Awake()
	{
		this.matLeft = this.left.GetComponent<Renderer>().materials[0];
		this.matRight = this.right.GetComponent<Renderer>().materials[0];
		this.animOffset = 0f;
		this.pivotTransform = base.transform;
		this.originalLeftPosition = this.left.transform.localPosition;
		this.originalRightPosition = this.right.transform.localPosition;
		this.useBounds = false;
		// Bounds need two assigned transforms. With fewer than that, FixedUpdate treats the wake
		// as always visible.
		if (this.visibilityBounds != null && this.visibilityBounds.Length > 1 && this.visibilityBounds[0] != null && this.visibilityBounds[1] != null)
		{
			this.useBounds = true;
		}
		this.m_lastPosition = base.transform.position;
	}

	private void Update()
	{
		// Once an external speed has arrived, the self-measured speed is no longer used, so the
		// two sources are not mixed.
		if (!this.m_isSpeedInit)
		{
			Vector3 position = base.transform.position;
			this._OnSpeedUpdate((position - this.m_lastPosition).magnitude * 60000f * Time.deltaTime);
			this.m_lastPosition = position;
		}
		this.matLeft.mainTextureOffset = new Vector2(this.animOffset, 0f);
		this.matRight.mainTextureOffset = new Vector2(this.animOffset, 0f);
	}

	public void OnSpeedUpdate(float newSpeed)
	{
		this._OnSpeedUpdate(newSpeed);
		this.m_isSpeedInit = true;
	}

	private void _OnSpeedUpdate(float newSpeed)
	{
		this.UpdateWakeAnimSpeed(newSpeed);
		this.UpdateWakeScale(newSpeed);
	}

	private void UpdateWakeAnimSpeed(float speed)
	{
		// The minWavesDampening floor keeps the texture moving at low speed. Example: speed 10,
		// waveDampening 1, dampening 50 and a 0.02 s frame give 10 / 50 * 0.02 = 0.004 per frame.
		float dampenedSpeed = Mathf.Max(speed * this.waveDampening, this.minWavesDampening);
		this.animOffset += dampenedSpeed / this.dampening * Time.deltaTime;
		// A zero dampening yields infinity or NaN here, and both fall back to 0, as does any value
		// past 100.
		if (float.IsNaN(this.animOffset))
		{
			this.animOffset = 0f;
		}
		if (this.animOffset > 100f)
		{
			this.animOffset = 0f;
		}
	}

	private void UpdateWakeScale(float speed)
	{
		this.wakeScaleX = this.UpdateWakeScaleDimension(this.wakeScaleX, speed, this.wakeSpeedScaleX);
		this.wakeScaleY = this.UpdateWakeScaleDimension(this.wakeScaleY, speed, this.wakeSpeedScaleY);
		this.wakeScaleZ = this.UpdateWakeScaleDimension(this.wakeScaleZ, speed, this.wakeSpeedScaleZ);
	}

	private float UpdateWakeScaleDimension(float wavesScale, float speed, Vector2 wakeScaleBounds)
	{
		// Mathf.Lerp clamps its fraction to 0..1, so speeds above maxSpeedForScaling give the
		// upper bound. Example: bounds (0.5, 1.5), maxSpeedForScaling 20 and speed 10 give 1.0.
		float lerpedScale = Mathf.Lerp(wakeScaleBounds.x, wakeScaleBounds.y, speed / this.maxSpeedForScaling);
		float targetScale = Mathf.Min(lerpedScale, wakeScaleBounds.y);
		// Within 0.001 of the target the scale is left unchanged.
		if (!((double)wavesScale < (double)targetScale - 0.001 || wavesScale > targetScale + 0.001f))
		{
			return wavesScale;
		}
		// Closes a wavesLerpTime * deltaTime share of the gap but stops 0.001 short, so it never
		// overshoots. Example: 0.5 toward 1.0 with wavesLerpTime 5 and 0.02 s gives 0.55. The
		// scale fields start at zero, so a new wake grows in.
		float easedScale = (wavesScale < targetScale) ? Mathf.Min(Mathf.Lerp(wavesScale, targetScale, this.wavesLerpTime * Time.deltaTime), targetScale - 0.001f) : Mathf.Max(Mathf.Lerp(wavesScale, targetScale, this.wavesLerpTime * Time.deltaTime), targetScale + 0.001f);
		wavesScale = easedScale;
		return easedScale;
	}

	private void FixedUpdate()
	{
		this.isVisible = true;
		if (this.useBounds)
		{
			this.isVisible = false;
			// The wake is visible only while the first bound is below world height zero and the
			// second is above it.
			if (this.visibilityBounds[0].position.y < 0f && this.visibilityBounds[1].position.y > 0f)
			{
				this.isVisible = true;
			}
		}
		if (!this.isVisible)
		{
			this.left.gameObject.SetActive(false);
			this.right.gameObject.SetActive(false);
			return;
		}
		this.left.gameObject.SetActive(true);
		this.right.gameObject.SetActive(true);
		this.y = this.pivotTransform.position.y;
		// Restoring the local positions first stops the lift below from adding up across steps.
		this.left.localPosition = this.originalLeftPosition;
		this.right.localPosition = this.originalRightPosition;
		this.leftPosition = this.left.position;
		this.rightPosition = this.right.position;
		if (this.leftPosition.y < this.ForcedY)
		{
			// Moves the side along the pivot's up axis by its shortfall below ForcedY. With a
			// level pivot, ForcedY 0 and a side at y -0.3, the side ends at 0.
			this.left.position = this.left.position + (this.leftPosition.y - this.ForcedY) * -this.pivotTransform.up;
		}
		if (this.rightPosition.y < this.ForcedY)
		{
			this.right.position = this.right.position + (this.rightPosition.y - this.ForcedY) * -this.pivotTransform.up;
		}
		// Keeps the heading but resets the up vector to world up. The side heights above were
		// measured before this rotation.
		this.pivotTransform.rotation = Quaternion.LookRotation(this.pivotTransform.forward, Vector3.up);
		this.pivotTransform.localScale = new Vector3(this.wakeScaleX, this.wakeScaleY, this.wakeScaleZ);
	}

	private Material matLeft;

	private Material matRight;

	[SerializeField]
	private float animOffset;

	public float dampening;

	public Transform left;

	public Transform right;

	private Vector3 originalLeftPosition;

	private Vector3 originalRightPosition;

	private Vector3 leftPosition;

	private Vector3 rightPosition;

	public float y;

	public float ForcedY;

	[Range(0f, 1f)]
	public float minWavesDampening;

	public Transform[] visibilityBounds;

	[Range(0f, 10f)]
	public float wavesLerpTime = 5f;

	[Header("Scale attributes")]
	public float maxSpeedForScaling;

	private float wakeScaleX;

	private float wakeScaleY;

	private float wakeScaleZ;

	private Transform pivotTransform;

	private bool useBounds;

	private bool isVisible = true;

	private bool m_isSpeedInit;

	private Vector3 m_lastPosition;

	[Header("Speed attributes")]
	[Range(0f, 1f)]
	public float waveDampening = 1f;

	public Vector2 wakeSpeedScaleX = new Vector2(0f, 1f);

	public Vector2 wakeSpeedScaleY = new Vector2(0f, 1f);

	public Vector2 wakeSpeedScaleZ = new Vector2(0f, 1f);
}
