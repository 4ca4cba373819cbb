/*
 * Popup that shows a newly obtained boat: it loads the boat prefab, strips its gameplay components
 * and stages the model in the UI, then plays an entrance animation. _Init resets, hides the
 * animated elements, loads and prepares the model, and shows the popup. It then waits for the
 * container to become fully opaque before playing sounds and two timed tweens. SoftClose runs a
 * half-second exit tween and hides through the parent manager. isOpening and isClosing keep
 * opening and closing from overlapping. trAnim needs at least five entries, and the prefab's
 * LODGroup, if any, needs at least three LODs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UI.PopupOverlay;
using UnityEngine;

public class NewBoatPopupSetup : PopupOverlayBase
{
	[SerializeField] Transform m_boatContainer;
	[SerializeField] TextMeshProUGUI m_labelBoatName;

	[SerializeField] float m_baseScale = 160;
	[SerializeField] float m_underWaterYOffset = 0.52f;

	[SerializeField] RectTransform m_boatAnchor;

	[SerializeField] Vector2 m_boatAnchorStartPosition = Vector2.zero;
	[SerializeField] Vector2 m_boatAnchorStopPosition = Vector2.zero;
	[SerializeField] Vector2 m_boatAnchorFinishPosition = Vector2.zero;

	[SerializeField] LobbyPopupsOverlayManager m_parent;

	[SerializeField] bool m_shouldActivateUnderWaterEffect;

	[SerializeField] RectTransform[] trAnim;
	Vector2[] posOriginal;
	Vector2[] posBefore;
	GameObject m_currentBoatGameObject;

	/// <summary>
	/// Records each animated element's layout position and a start point 200 units to its left,
	/// used as endpoints by the entrance tween.
	/// </summary>
	private void Start()
	{
		posOriginal = new Vector2[trAnim.Length];
		posBefore = new Vector2[trAnim.Length];
		for (int i=0; i<trAnim.Length; i++)
		{
			posOriginal[i] = trAnim[i].GetComponent<RectTransform>().anchoredPosition;
			posBefore[i] = trAnim[i].GetComponent<RectTransform>().anchoredPosition + Vector2.left*200f;
		}
	}

	public override void Show(Action hideCallback, object data)
	{
		base.Show(hideCallback, data);
		// Expects data to be a BoatSetupData, because the cast throws for any other non-null type.
		m_labelBoatName.text = ((BoatSetupData)data).Name;
	}

	bool isClosing;
	bool isOpening;
	public void SoftClose()
	{
		// Ignored while either animation runs, so a close cannot cut into the entrance or start
		// twice.
		if (!isClosing && !isOpening)
		{
			isClosing = true;
			StartCoroutine(CloseCoroutine());
		}
	}

	IEnumerator CloseCoroutine()
	{
		SoundsManager.Instance.PlaySound(SoundAction.WhooshReversed);

		float timer = 0;
		while (timer < 1)
		{
			// The multiplier of 2 makes the exit last about half a second.
			timer += Time.deltaTime * 2;
			float ratio = Transitions.getTransition(Transitions.Type.easeIn, timer);
			m_boatAnchor.anchoredPosition = Vector2.LerpUnclamped(m_boatAnchorStopPosition, m_boatAnchorFinishPosition, ratio);

			m_container.GetComponent<CanvasGroup>().alpha = (1 - ratio);
			yield return null;
		}
		// Stops the looping firework sound started by the entrance.
		if (firework != null)
		{
			SoundsManager.Instance.StopSound(firework);
		}
		m_parent.Hide(this);
		isClosing = false;
		yield return null;
	}

	SoundPlayer firework;
	protected override IEnumerator _Init(object data, Action hideCallback = null)
	{
		isOpening = true;

		_Reset();
		m_hideCallback = hideCallback;
		State = PopupState.Loading;

		// Hides every animated element until the entrance tween fades it in.
		for (int i=0; i<trAnim.Length; i++)
			trAnim[i].GetComponent<CanvasGroup>().alpha = 0;

		yield return null;

		Transform anchor = m_boatAnchor;

		BoatSetupData data_ = data as BoatSetupData;

		// Without boat data or a prefab name, the popup is still shown, just without a model, and
		// SoftClose is allowed again.
		if (data_ == null) {
			isOpening = false;
			_OnDone();
			yield break;
		}
		string tag = data_.UnityTag;
		BoatsListManager boatsListManager = BoatsListManager.Instance;
		string assetName = boatsListManager != null ? boatsListManager.GetBoatPrefabName(data_.UnityTag) : null;
		if (string.IsNullOrEmpty(assetName)) {
			isOpening = false;
			_OnDone();
			yield break;
		}
		// load the boat prefab from bundle manager
		BundleManager.Instance.LoadGameObject("vrships-"+tag, assetName, (boatGo) => {
			m_currentBoatGameObject = Instantiate(boatGo);
			return;
		}, false);
		// Waits for the asynchronous load callback to instantiate the boat. If it never does,
		// initialisation does not finish.
		yield return new WaitUntil(() => {
			return m_currentBoatGameObject != null;
		});
		m_currentBoatGameObject.SetActive(true);
		m_currentBoatGameObject.transform.localScale = Vector3.one;
		m_currentBoatGameObject.transform.localEulerAngles = Vector3.zero;
		m_currentBoatGameObject.transform.localPosition = Vector3.zero;

		SailsController sailController = m_currentBoatGameObject.GetComponent<SailsController>();
		if (sailController != null)
		{
			// Removes gameplay components so the display copy does not act like a racing boat.
			Destroy(sailController);
		}
		OffscreenTarget offscreenTarget = m_currentBoatGameObject.GetComponent<OffscreenTarget>();
		if (offscreenTarget != null)
		{
			Destroy(offscreenTarget);
		}
		Boat boatComp = m_currentBoatGameObject.GetComponent<Boat>();
		if (boatComp != null)
		{
			if (boatComp.boatSkeleton != null && boatComp.boatSkeleton.canDeactivateOccluder
				&& boatComp.boatSkeleton.occluder != null && boatComp.boatSkeleton.occluder.gameObject != null)
			{
				boatComp.boatSkeleton.occluder.gameObject.SetActive(false);
			}

			boatComp.IsTrailEnabled = false;
			boatComp.IsOccluderEnabled = false;
			boatComp.SetUser(null);
			boatComp.IsFakeTrailEnabled = true;
			// Trail and occluder settings are applied before the Boat component is destroyed.
			Destroy(boatComp);
		}

		// Apply Colors
		BoatsDecorationsManager.Decoration colors = BoatsDecorationsManager.Instance.GetSelectedColorDecoration(data_.BoatId);
		BoatDecoration boatDecoration = m_currentBoatGameObject.GetComponent<BoatDecoration>();
		if (boatDecoration != null && colors != null)
		{
			boatDecoration.SetColors(colors.Color1, colors.Color2);
		}

		LODGroup lodGroup = m_currentBoatGameObject.GetComponent<LODGroup>();
		Bounds bounds = new Bounds();
		if (lodGroup != null)
		{
			lodGroup.enabled = false;
			// Disables LOD switching and keeps only renderers in the first LOD or in no LOD, so
			// exactly one level of detail is drawn.
			LOD[] lods = lodGroup.GetLODs();
			List<Renderer> lod1RendererList = new List<Renderer>( lods[0].renderers );
			List<Renderer> lod2RendererList = new List<Renderer>( lods[1].renderers );
			List<Renderer> lod3RendererList = new List<Renderer>( lods[2].renderers );

			MeshRenderer[] renderers = m_currentBoatGameObject.GetComponentsInChildren<MeshRenderer>();
			for(int i = 0; i < renderers.Length; i++)
			{
				MeshRenderer renderer = renderers[i];
				// Marker, radar and wake layers are always hidden in the preview.
				if (renderer.gameObject.layer == LayerMask.NameToLayer("GamespaceMarkers") || renderer.gameObject.layer == LayerMask.NameToLayer("MiniMapRadar") ||
					renderer.gameObject.layer == LayerMask.NameToLayer("Wake"))
				{
					renderer.enabled = false;
				}
				else
				{
					renderer.enabled = lod1RendererList.Contains(renderer) || (!lod2RendererList.Contains(renderer) && !lod3RendererList.Contains(renderer));
				}

				if (renderer.enabled)
				{
					// The bounds start as a zero box at the origin, so they include the origin as
					// well as every visible renderer.
					bounds.Encapsulate(renderer.bounds);

					if (renderer.material.HasProperty("_UnderWater"))
					{
						renderer.material.SetFloat("_UnderWater", m_shouldActivateUnderWaterEffect ? 1 : 0);
					}
					if (renderer.material.HasProperty("_OffsetY"))
					{
						renderer.material.SetFloat("_OffsetY", m_underWaterYOffset);
					}

					renderer.gameObject.layer = LayerMask.NameToLayer("UI");
				}

				// Applied to every renderer, hidden or not, so the model draws above the UI.
				renderer.sortingLayerName = "OverUI";
				renderer.sortingOrder = 20;
			}
		}
		// Fits the model to a fixed height: a half-height of 2 gives 160 / 2 = 80. Without a
		// LODGroup the bounds stay empty and the scale is left unchanged.
		var scaleDiv = bounds.extents.y;
		if (scaleDiv != 0)
		{
			m_boatContainer.localScale = Vector3.one * (m_baseScale/scaleDiv);
		}

		// Starts at zero size so the tween below can grow the model in.
		m_currentBoatGameObject.transform.localScale = Vector3.zero;
		m_currentBoatGameObject.transform.SetParent(anchor, false);

		_OnDone();

		CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>(true);
		// Waits until the first CanvasGroup under the popup is fully opaque before starting sounds
		// and motion.
		while (canvasGroup.alpha < 1)
		{
			yield return null;
		}
		firework = SoundsManager.Instance.PlaySound(SoundAction.FireWorks);
		SoundsManager.Instance.PlaySound(SoundAction.LevelUp);

		bool hasWooshed = false;

		float timer = 0;
		while (timer < 1)
		{
			// Half speed, so this phase lasts about two seconds.
			timer += Time.deltaTime * 1/2f;

			float ratio = Transitions.getTransition(Transitions.Type.easeOutCubic, timer);

			trAnim[0].GetComponent<CanvasGroup>().alpha = (timer);
			trAnim[0].GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(posBefore[0], posOriginal[0], ratio);

			trAnim[1].GetComponent<CanvasGroup>().alpha = (timer);
			trAnim[1].GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(posBefore[1], posOriginal[1], ratio);

			trAnim[2].GetComponent<CanvasGroup>().alpha = (timer);
			trAnim[2].GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(posBefore[2], posOriginal[2], ratio);

			// Plays the whoosh once, at about 0.6 seconds into the phase.
			if (!hasWooshed && timer > 0.3f)
			{
				hasWooshed = true;
				SoundsManager.Instance.PlaySound(SoundAction.Whoosh);
			}

			m_boatAnchor.anchoredPosition = Vector2.LerpUnclamped(m_boatAnchorStartPosition, m_boatAnchorStopPosition, ratio);
			m_currentBoatGameObject.transform.localScale = Vector3.one * ratio;
			yield return null;
		}

		// Snaps to exact full size, because the last step's timer can overshoot 1.
		m_currentBoatGameObject.transform.localScale = Vector3.one;


		timer = 0f;
		// A second phase of about one second fades in trAnim[3] and slides and fades trAnim[4].
		while (timer < 1)
		{
			timer += Time.deltaTime;

			float ratio = Transitions.getTransition(Transitions.Type.easeOutCubic, timer);

			trAnim[3].GetComponent<CanvasGroup>().alpha = (timer);

			trAnim[4].GetComponent<CanvasGroup>().alpha = (ratio);
			trAnim[4].GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(posBefore[4], posOriginal[4], ratio);
			yield return null;
		}

		yield return null;

		// Cleared only after both tweens finish, which allows SoftClose from this point.
		isOpening = false;
	}

	protected override void _Reset()
	{
		m_labelBoatName.text = string.Empty;
		if (m_currentBoatGameObject != null)
		{
			// Destroys the previous model so repeated openings do not stack boats under the
			// anchor.
			Destroy(m_currentBoatGameObject);
		}
		base._Reset();
	}

	void _OnDone()
	{
		IsInit = true;

		m_container.SetActive(true);
		State = PopupState.Showing;
	}
}
