/*
 * Keeps the UI pieces attached to one boat in step with that boat's user: radar markers, priority
 * markers and the offscreen locator. SetUser chooses which radar marker shows and stores the user.
 * UpdatePriorities toggles the priority markers from the user's rule and state. UpdateColor tints
 * the locator and every radar sprite. Update rescales the radar markers to the radar camera's zoom
 * each frame and follows the stored user's leg index. Awake needs a MiniMapRadarCamera in the
 * scene and both priority markers assigned.
 */
using UnityEngine;

/// <summary>
/// Helper component to easily auto reference all references to an instance of boat UI.
/// </summary>
public class BoatUIManager : MonoBehaviour
{
	/// <summary>
	/// Multiplied by a radius in ScaleTo: radius 10 gives 1.5, and any radius below about 6.67 is
	/// raised to the floor of 1.
	/// </summary>
	const float radiusToScaleRatio = 0.15f; // for every 10m, a scale of 1.5
	#region Inspector Values
	[Header("Radar")]
	public Transform radarMarkerRoot;
	public GameObject radarMarkerPlayer;
	public GameObject radarMarkerOtherBoat;
	#endregion Inspector Values
	#region Public
	public SpriteRenderer[] RadarMarkers {
		get {
			// Collected once, inactive children included, then cached. Sprites added under the
			// root later are not picked up. With no root assigned this returns null.
			if (null == this.radarMarkers && null != this.radarMarkerRoot) this.radarMarkers = radarMarkerRoot.GetComponentsInChildren<SpriteRenderer>(true);
			return this.radarMarkers;
		}
	}
	[Header("Priority")]
	public Transform priorityMarkerRoot;
	public GameObject priorityMarker;
	public GameObject noPriorityMarker;
	public bool HasAPriorityMarker {
		// True while either priority marker is shown, judged by its own active flag rather than
		// its parent's.
		get { return (this.priorityMarker != null && this.priorityMarker.activeSelf) || (this.noPriorityMarker != null && this.noPriorityMarker.activeSelf); }
	}
	#endregion Public
	#region Private
	SpriteRenderer[] radarMarkers;
	#endregion Private

	[Header("Others")]
	[SerializeField] OffscreenTarget offscreenTargetComp;

	Vector3 defaultMarkPosition = new Vector3(0, -1, 0);

	// Last known leg index of the current user
	int currentUserLegIdx = -1;

	MiniMapRadarCamera miniMapRadarCamera;
	Camera radarCamera;

	User currentUser;
	GameplayManager gameplayManager;

	PriorityInfo priorityInfo;

	#region Unity Callbacks

	void Awake()
	{
		// Both priority markers start hidden until UpdatePriorities decides otherwise.
		priorityMarker.SetActive(false);
		noPriorityMarker.SetActive(false);

		priorityInfo = FindObjectOfType<PriorityInfo>();
		miniMapRadarCamera = FindObjectOfType<MiniMapRadarCamera>();
		// Throws if no MiniMapRadarCamera exists, and Update reads radarCamera every frame.
		radarCamera = miniMapRadarCamera.GetComponent<Camera>();
	}

	#endregion Unity Callbacks
	public void ScaleTo(float radius = 1f)
	{
		// Worked example: radius 20 gives 20 * 0.15 = 3, so the priority root is scaled to
		// (3,3,3). Radius 4 gives 0.6, which is raised to 1.
		float scale = radius * radiusToScaleRatio;
		scale = Mathf.Max(1f, scale);
		if (this.priorityMarkerRoot != null) this.priorityMarkerRoot.transform.localScale = Vector3.one * scale;
	}
	public void UpdatePriorities(User user = null)
	{
		// A missing user, the focused user and a user with no priority rule all hide both markers.
		if (user == null || user == UsersManager.Instance.FocusedUser || user.CurrentPriorityRule == AlvaRen.Common.Protocol.PriorityRuleIDs.None)
		{
			if (this.noPriorityMarker.activeInHierarchy) this.noPriorityMarker.SetActive(false);
			if (this.priorityMarker.activeInHierarchy) this.priorityMarker.SetActive(false);
			return;
		}
		bool hasPriority = user.CurrentPriorityState == User.PriorityState.Priority;
		// The marker named noPriorityMarker is shown exactly when the user is in the Priority
		// state.
		this.noPriorityMarker.SetActive(hasPriority);
		// The other marker changes only while rule display is enabled. Otherwise it keeps its
		// previous state.
		if (this.priorityInfo != null && this.priorityInfo.IsRuleDisplayEnabled)
			this.priorityMarker.SetActive(!hasPriority);
	}
	public void SetUser(User user)
	{
		if (user != null)
		{
			// A local user gets the player marker and any other user gets the other-boat marker. A
			// null user hides both and leaves currentUser unchanged.
			this.radarMarkerPlayer.SetActive(user.IsLocal);
			this.radarMarkerOtherBoat.SetActive(!user.IsLocal);
			this.currentUser = user;
		}
		else
		{
			this.radarMarkerPlayer.SetActive(false);
			this.radarMarkerOtherBoat.SetActive(false);
		}
	}
	public void UpdateColor(Color newColor)
	{
		// Offscreen locator
		if (this.offscreenTargetComp != null)
		{
			this.offscreenTargetComp.Color = newColor;
		}
		// MiniMapRadar
		foreach (SpriteRenderer spriteRenderer in this.RadarMarkers)
		{
			spriteRenderer.color = newColor;
		}
	}
	#region Originnaly from MiniMapRadarManager
	void Update()
	{
		// Scale the boat marker size based on radar zoom:
		float radarMarkerAdjustScale = radarCamera.orthographicSize * 0.005f;
		radarMarkerPlayer.transform.localScale = new Vector3(radarMarkerAdjustScale, radarMarkerAdjustScale, radarMarkerAdjustScale);
		radarMarkerOtherBoat.transform.localScale = new Vector3(radarMarkerAdjustScale, radarMarkerAdjustScale, radarMarkerAdjustScale) * 0.5f;

		if (gameplayManager == null)
		{
			// The first frame only caches the manager and returns, so leg tracking starts on the
			// next frame.
			gameplayManager = GameplayManager.Instance;
			return;
		}

		// Track the user's current leg index
		if (currentUserLegIdx != currentUser.LegIndex)
		{
			currentUserLegIdx = currentUser.LegIndex;
		}
	}

	#endregion
}
