/*
 * Fades and repositions three port and starboard pairs of wake objects once per physics step.
 * Start disables the component when any main or rudder wake reference is missing. FixedUpdate
 * raises the material alpha of all six objects through _HandleWakeColor and
 * _IncrementMaterialsAlpha, which cap it at 0.5. It then eases the four trail pivots toward height
 * zero and moves the rudder and board trail renderers onto their pivots in x and z. OnHeelUpdate
 * stores the latest heel angle for the heel check in _UpdatePivotPosition.
 */
using System;
using UnityEngine;

public class WakeMulti : MonoBehaviour
{
	private void Start()
	{
		if (this.m_wakePort == null || this.m_wakeStbd == null || this.m_wakeTrailRudderPort == null || this.m_wakeTrailRudderStbd == null)
		{
			Debug.LogError(base.name + " WakeMulti.cs: missing components!");
			base.enabled = false;
		}
	}

	public void OnHeelUpdate(float newHeel)
	{
		this.m_newHeelAngle = newHeel;
	}

	private void FixedUpdate()
	{
		// The main wakes step by 0.075 per call and the rudder and board trails by 0.015. From
		// zero alpha, the main wakes take seven steps to reach the 0.5 cap and the trails take
		// thirty-four.
		this._UpdateTrail(this.heelThreshold, this.m_wakePort, this.m_wakeStbd, this.m_shouldShowWakePort, this.m_shouldShowWakeStbd, false, 0.075f, this.heelHidingThreshold);
		this._UpdateTrail(this.rudderTrailsHeelThreshold, this.m_wakeTrailRudderPort, this.m_wakeTrailRudderStbd, this.m_shouldShowWakeTrailRudderPort, this.m_shouldShowWakeTrailRudderStbd, false, 0.015f, 0f);
		this._UpdateTrail(this.boardTrailsHeelThreshold, this.m_wakeTrailBoardPort, this.m_WakeTrailBoardStbd, this.m_shouldShowWakeTrailBoardPort, this.m_shouldShowWakeTrailBoardStbd, false, 0.015f, 0f);
		// Pivots are moved before the renderers are snapped to them, so the snap uses this step's
		// pivot positions.
		this._UpdatePivotPosition(this.wakeTrailRudderPortPivot, 0f);
		this._UpdatePivotPosition(this.wakeTrailRudderStbdPivot, 0f);
		this._UpdatePivotPosition(this.wakeTrailBoardPortPivot, 0f);
		this._UpdatePivotPosition(this.wakeTrailBoardStbdPivot, 0f);
		this._UpdateWakePositionToPivot(this.m_wakeTrailRudderStbd, this.wakeTrailRudderStbdPivot);
		this._UpdateWakePositionToPivot(this.m_wakeTrailRudderPort, this.wakeTrailRudderPortPivot);
		this._UpdateWakePositionToPivot(this.m_WakeTrailBoardStbd, this.wakeTrailBoardStbdPivot);
		this._UpdateWakePositionToPivot(this.m_wakeTrailBoardPort, this.wakeTrailBoardPortPivot);
	}

	private void _UpdateTrail(float threshold, GameObject wakePort, GameObject wakeStbd, bool shouldShowPort, bool shouldShowStbd, bool shouldUseHidingThreshold, float incValue = 0.015f, float hidingThreshold = 0f)
	{
		shouldShowPort = true;
		shouldShowStbd = true;
		this._HandleWakeColor(wakePort, shouldShowPort, incValue);
		this._HandleWakeColor(wakeStbd, shouldShowStbd, incValue);
	}

	private void _UpdatePivotPosition(Transform pivot, float threshold = 0f)
	{
		if (pivot != null)
		{
			if (threshold != 0f)
			{
				// With a nonzero threshold, the pivot moves only while the heel lies strictly
				// between -threshold and threshold.
				if (Mathf.Abs(pivot.transform.position.y) > 0.1f && threshold > this.m_newHeelAngle && -threshold < this.m_newHeelAngle)
				{
					if (pivot.transform.position.y < 0f)
					{
						pivot.transform.Translate(Vector3.up * Time.deltaTime * 5f);
						return;
					}
					pivot.transform.Translate(Vector3.down * Time.deltaTime * 5f);
				}
			}
			else if (Mathf.Abs(pivot.transform.position.y) > 0.1f)
			{
				// Reached only when the height is more than 0.1 from zero, which gives a dead band
				// around zero.
				if (pivot.transform.position.y < 0f)
				{
					// Translate uses the pivot's local axes by default, at 5 units per second. In
					// FixedUpdate deltaTime is the fixed step, so at 0.02 s each call moves 0.1.
					pivot.transform.Translate(Vector3.up * Time.deltaTime * 5f);
					return;
				}
				pivot.transform.Translate(Vector3.down * Time.deltaTime * 5f);
				return;
			}
		}
		else
		{
			Debug.Log(base.name + " no pivot found");
		}
	}

	private bool _ShouldShowTrail(float threshold, bool isPort)
	{
		if (this.m_newHeelAngle < -threshold)
		{
			return !isPort;
		}
		if (this.m_newHeelAngle > threshold)
		{
			return isPort;
		}
		return true;
	}

	private void _UpdateWakePositionToPivot(GameObject GO, Transform pivotPoint)
	{
		// Passing true includes inactive children, so hidden renderers are moved too.
		MeshRenderer[] componentsInChildren = GO.GetComponentsInChildren<MeshRenderer>(true);
		if (pivotPoint == null)
		{
			Debug.Log("No pivotPoint for: " + componentsInChildren);
			return;
		}
		foreach (MeshRenderer meshRenderer in componentsInChildren)
		{
			// Only world x and z follow the pivot; each renderer keeps its own height.
			meshRenderer.transform.position = new Vector3(pivotPoint.position.x, meshRenderer.transform.position.y, pivotPoint.transform.position.z);
		}
	}

	private void _HandleWakeColor(GameObject wakeGameObject, bool shouldIncrement, float incValue = 0.015f)
	{
		// A false shouldIncrement turns the step negative, which fades the object out.
		incValue = (shouldIncrement ? incValue : (-incValue));
		bool allFadedOut = true;
		// The object is activated before the alpha pass and switched off afterwards only if every
		// tracked alpha is zero. With no renderers, or no _Color or _TintColor property, the flag
		// stays true and the object ends inactive.
		wakeGameObject.SetActive(true);
		MeshRenderer[] componentsInChildren = wakeGameObject.GetComponentsInChildren<MeshRenderer>(true);
		if (componentsInChildren != null)
		{
			foreach (MeshRenderer meshRenderer in componentsInChildren)
			{
				if (!this._IncrementMaterialsAlpha(meshRenderer.materials, incValue))
				{
					allFadedOut = false;
				}
			}
		}
		wakeGameObject.SetActive(!allFadedOut);
	}

	private bool _IncrementMaterialsAlpha(Material[] mats, float incValue)
	{
		// Returns true only when every _Color and _TintColor alpha found is zero after the step.
		bool result = true;
		foreach (Material material in mats)
		{
			if (material.HasProperty("_Color"))
			{
				Color color = material.GetColor("_Color");
				color.a += incValue;
				// Alpha is held between 0 and 0.5, so 0.49 plus 0.075 becomes 0.5 and 0.01 minus
				// 0.015 becomes 0.
				if (color.a > 0.5f)
				{
					color.a = 0.5f;
				}
				else if (color.a < 0f)
				{
					color.a = 0f;
				}
				if (color.a > 0f)
				{
					result = false;
				}
				material.SetColor("_Color", color);
			}
			if (material.HasProperty("_TintColor"))
			{
				Color color2 = material.GetColor("_TintColor");
				color2.a += incValue;
				if (color2.a > 0.5f)
				{
					color2.a = 0.5f;
				}
				else if (color2.a < 0f)
				{
					color2.a = 0f;
				}
				if (color2.a > 0f)
				{
					result = false;
				}
				material.SetColor("_TintColor", color2);
			}
		}
		return result;
	}

	[SerializeField]
	private GameObject m_wakePort;

	[SerializeField]
	private GameObject m_wakeStbd;

	[SerializeField]
	private GameObject m_wakeTrailRudderPort;

	[SerializeField]
	private GameObject m_wakeTrailRudderStbd;

	[SerializeField]
	private GameObject m_wakeTrailBoardPort;

	[SerializeField]
	private GameObject m_WakeTrailBoardStbd;

	[Range(0f, 30f)]
	public float heelThreshold;

	[Range(0f, 30f)]
	public float boardTrailsHeelThreshold;

	[Range(0f, 30f)]
	public float rudderTrailsHeelThreshold;

	[Range(0f, 30f)]
	public float heelHidingThreshold;

	public Transform wakeTrailRudderPortPivot;

	public Transform wakeTrailRudderStbdPivot;

	public Transform wakeTrailBoardPortPivot;

	public Transform wakeTrailBoardStbdPivot;

	private bool m_shouldShowWakePort = true;

	private bool m_shouldShowWakeStbd;

	private bool m_shouldShowWakeTrailRudderPort = true;

	private bool m_shouldShowWakeTrailRudderStbd;

	private bool m_shouldShowWakeTrailBoardPort = true;

	private bool m_shouldShowWakeTrailBoardStbd;

	/// <summary>
	/// Holds the heel angle last passed to OnHeelUpdate.
	/// </summary>
	private float m_newHeelAngle;
}
