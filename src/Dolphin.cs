/*
 * Makes a decorative dolphin jump near the boats at random intervals. Start waits for
 * NetworkManager, deactivates the object in observation mode, and otherwise waits for the local
 * user's boat before scaling the dolphin and scheduling the first Jump. Each Jump moves the
 * dolphin with SetTransform, fires the animator trigger and schedules the next Jump. SetTransform
 * places the dolphin beside the first buoy with active laylines, or at a random point when there
 * is no local boat or no buoy list, then pushes it clear of boats using IsTooCloseFromBoats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class Dolphin : MonoBehaviour
{
	private void Awake()
	{
		this.currentTransform = base.transform;
		this.animator = base.GetComponent<Animator>();
		this.boatsTransform = new List<Transform>();
	}

	private IEnumerator Start()
	{
		// WaitWhile checks again every frame; the first Jump is scheduled only after both waits
		// finish, so SetTransform can rely on the managers and the local boat.
		yield return new WaitWhile(() => Singleton<NetworkManager>.Instance == null);
		if (Singleton<NetworkManager>.Instance.GameMode == NetworkManager.Mode.Observation)
		{
			base.gameObject.SetActive(false);
			yield break;
		}
		yield return new WaitWhile(() => Singleton<UsersManager>.Instance == null
			|| Singleton<UsersManager>.Instance.LocalUser == null
			|| Singleton<UsersManager>.Instance.LocalUser.BoatData == null
			|| Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject == null);
		this.localUserTransform = Singleton<UsersManager>.Instance.LocalUser.BoatData.BoatObject.GetComponent<Transform>();
		// A VisualScaling of zero or less leaves the object's scale unchanged.
		float scaleRatio = Singleton<UsersManager>.Instance.LocalUser.BoatData.Setup.General.VisualScaling;
		if (scaleRatio > 0f)
		{
			this.currentTransform.localScale = Vector3.one * scaleRatio;
		}
		base.Invoke("Jump", this.jumpTimeIntervalBounds.x);
	}

	private void Jump()
	{
		this.SetTransform();
		this.animator.SetTrigger("Jump");
		// Cancelling first leaves only one Jump scheduled at a time; the next delay is drawn from
		// jumpTimeIntervalBounds, 20 to 40 seconds by default.
		base.CancelInvoke("Jump");
		base.Invoke("Jump", UnityEngine.Random.Range(this.jumpTimeIntervalBounds.x, this.jumpTimeIntervalBounds.y));
	}

	private void SetTransform()
	{
		this.boatsTransform.Clear();
		foreach (User user in Singleton<UsersManager>.Instance.Users)
		{
			this.boatsTransform.Add(user.BoatData.BoatObject.transform);
		}
		if (this.localUserTransform != null && Singleton<GameplayManager>.Instance.Buoys != null)
		{
			ReadOnlyCollection<Buoy> buoys = Singleton<GameplayManager>.Instance.Buoys;
			// If no buoy has active laylines, the loop ends without a break and the dolphin keeps
			// its previous position going into the push-away step.
			foreach (Buoy buoy in buoys)
			{
				if (!buoy.AreLaylinesActive)
				{
					continue;
				}
				// The dolphin starts on the buoy and moves 8 to 12 units toward the local boat, or
				// away from it when that boat is within minDistanceBoat of the buoy; then x gets
				// ±1, z gets ±4 and y is set to 0.
				this.currentTransform.position = buoy.gameObject.transform.position;
				Vector3 offset = this.localUserTransform.position - this.currentTransform.position;
				float distance = offset.magnitude;
				offset = offset.normalized * UnityEngine.Random.Range(this.randomDistanceFromBouy.x, this.randomDistanceFromBouy.y);
				if (distance < this.minDistanceBoat)
				{
					offset *= -1f;
				}
				this.currentTransform.position += offset;
				this.currentTransform.position = new Vector3(
					this.currentTransform.position.x + UnityEngine.Random.Range(-this.randomPositionFromDirection.x, this.randomPositionFromDirection.x),
					0f,
					this.currentTransform.position.z + UnityEngine.Random.Range(-this.randomPositionFromDirection.y, this.randomPositionFromDirection.y));
				break;
			}
		}
		else
		{
			this.currentTransform.position = new Vector3(
				UnityEngine.Random.Range(-this.positionBounds.x, this.positionBounds.x),
				0f,
				UnityEngine.Random.Range(-this.positionBounds.y, this.positionBounds.y));
		}
		Vector3 direction;
		int attempts = 0;
		// Each push moves away from only the first boat found too close, which can bring the
		// dolphin near another boat, so the loop stops after 10 pushes.
		while (this.IsTooCloseFromBoats(out direction) && attempts < 10)
		{
			this.currentTransform.position += direction;
			attempts++;
		}
		this.currentTransform.rotation = Quaternion.identity;
		this.currentTransform.Rotate(0f, UnityEngine.Random.Range(0f, 360f), 0f);
	}

	private bool IsTooCloseFromBoats(out Vector3 direction)
	{
		foreach (Transform boat in this.boatsTransform)
		{
			direction = this.currentTransform.position - boat.position;
			float distance = Vector3.Magnitude(direction);
			if (distance < this.minDistanceBoat)
			{
				// The push length is 1 + minDistanceBoat − distance, which leaves the dolphin 1
				// unit past the limit: with a limit of 22 and a distance of 10 it moves 13 and
				// ends 23 away.
				direction = direction.normalized * (1f + this.minDistanceBoat - distance);
				return true;
			}
		}
		direction = Vector3.zero;
		return false;
	}

	private Animator animator;

	private Transform currentTransform;

	private Transform localUserTransform;

	private List<Transform> boatsTransform;

	[SerializeField]
	private Vector2 jumpTimeIntervalBounds = new Vector2(20f, 40f);

	[SerializeField]
	private Vector2 positionBounds = new Vector2(-150f, 150f);

	[SerializeField]
	private float minDistanceBoat = 22f;

	[SerializeField]
	private Vector2 randomDistanceFromBouy = new Vector2(8f, 12f);

	[SerializeField]
	private Vector2 randomPositionFromDirection = new Vector2(1f, 4f);
}
