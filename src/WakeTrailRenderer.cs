/*
 * Keeps a TrailRenderer's point at a fixed world height and scrolls its texture. Start caches the
 * trail's transform and texture offset, finds the Boat among the parents and sets the texture
 * scale. Update can move the trail to where the line between two reference transforms reaches
 * forcedHeight, and disables the renderer when that height lies outside them. It then locks y to
 * yLockedPosition and advances the offset.
 */
using System;
using UnityEngine;

public class WakeTrailRenderer : MonoBehaviour
{
	private void Start()
	{
		this.wakeTrailTransform = this.wakeTrailRenderer.GetComponent<Transform>();
		this.trailTextureOffset = this.wakeTrailRenderer.material.mainTextureOffset;
		this.boat = base.GetComponentInParent<Boat>();
		this.wakeTrailRenderer.material.mainTextureScale = this.textureScale;
	}

	private void Update()
	{
		if (this.useHeightBounds)
		{
			float y = this.referenceTop.position.y;
			float y2 = this.referenceBot.position.y;
			if (y2 > this.forcedHeight || y < this.forcedHeight)
			{
				// The height lock and scrolling below still run while the renderer is disabled.
				this.wakeTrailRenderer.enabled = false;
			}
			else
			{
				if (!this.wakeTrailRenderer.enabled)
				{
					this.wakeTrailRenderer.enabled = true;
				}
				float num = (this.forcedHeight - y2) / (y - y2);
				num = Mathf.Min(1f, Mathf.Max(0f, num));
				this.wakeTrailTransform.position = Vector3.Lerp(this.referenceBot.position, this.referenceTop.position, num);
			}
		}
		this.wakeTrailPosition = this.wakeTrailTransform.position;
		// This overrides the height from the bounds step, so the trail always sits at
		// yLockedPosition.
		this.wakeTrailPosition.y = this.yLockedPosition;
		this.wakeTrailTransform.SetPositionAndRotation(this.wakeTrailPosition, this.wakeTrailTransform.rotation);
		this.currentOffsetSpeed = this.offsetSpeed;
		if (this.boat != null && this.boat.User != null && this.boat.User.BoatData != null && this.boat.User.BoatData.DisplayedState != null)
		{
			// With boat data present, speed in knots divided by offsetSpeedRatio replaces
			// offsetSpeed. Example: 12 knots over -600 gives -0.02. The step is added once per
			// frame.
			this.boatSpeed = this.boat.User.BoatData.DisplayedState.Advance.SpeedKnots;
			this.currentOffsetSpeed = this.boatSpeed / this.offsetSpeedRatio;
		}
		this.trailTextureOffset.x = this.trailTextureOffset.x + this.currentOffsetSpeed;
		this.wakeTrailRenderer.material.mainTextureOffset = this.trailTextureOffset;
	}

	[SerializeField]
	private TrailRenderer wakeTrailRenderer;

	private Transform wakeTrailTransform;

	private Vector3 wakeTrailPosition;

	private Vector2 trailTextureOffset;

	private Boat boat;

	[SerializeField]
	private float boatSpeed;

	[SerializeField]
	private float yLockedPosition = 0.1f;

	[SerializeField]
	private float offsetSpeedRatio = -600f;

	[SerializeField]
	[Range(-1f, 1f)]
	private float offsetSpeed = -0.02f;

	[SerializeField]
	private float currentOffsetSpeed;

	[SerializeField]
	private Vector2 textureScale = new Vector2(2f, 1f);

	[Header("Y Bounds")]
	[SerializeField]
	private bool useHeightBounds;

	[SerializeField]
	private Transform referenceTop;

	[SerializeField]
	private Transform referenceBot;

	[SerializeField]
	private float forcedHeight = 0.01f;
}
