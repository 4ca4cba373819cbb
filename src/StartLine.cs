/*
 * Places the race start line between two buoys and switches its visuals from tutorial, race and
 * local-player state. SetupBuoys centres the line between the buoys, stretches its container to
 * their distance, and rescales the textures and the radar icon. SetupFalseStart spawns or removes
 * a false-start marker. Update chooses a lineState every frame, and UpdateState applies it only
 * when it differs from the last one, so objects and materials are touched only on transitions.
 */
using System.Linq;
using UnityEngine;

public class StartLine : MonoBehaviour
{
	[SerializeField]
	private Transform container                   = null;

	[SerializeField]
	private GameObject startText                  = null;

	[SerializeField]
	private GameObject finishText                 = null;

	[SerializeField]
	private GameObject startLine                  = null;

	[SerializeField]
	private GameObject endLine                    = null;

	[SerializeField]
	private Transform radarIcon                   = null;

	/// <summary>
	/// Line length at which the radar icon's scale is 1; SetupBuoys divides the buoy distance by
	/// this value.
	/// </summary>
	[SerializeField]
	private float radarIconOriginalLength         = 114.0f;

	[SerializeField]
	private MeshRenderer endLineMesh              = null;

	[SerializeField]
	private MeshRenderer m_raceIntroductionLineMesh = null;

	[SerializeField]
	private MeshRenderer startLineMesh            = null;

	[SerializeField]
	private GameObject falseStartPrefab           = null;

	/// <summary>
	/// Instance spawned from falseStartPrefab, kept so that a later call can destroy it.
	/// </summary>
	private GameObject falseStart                 = null;

	[SerializeField]
	private Color colorGreen                      = Color.green;

	[SerializeField]
	private Color colorRed                        = Color.red;

	/// <summary>
	/// Tint for the disabled state; the default clear colour hides the line while its object stays
	/// active.
	/// </summary>
	[SerializeField]
	private Color colorDisabled                   = Color.clear;

	private enum lineState
	{
		disabled,
		red,		// no user is in front of line
		start,		// a user is in front of the line
		finished,   // race is over
		highlighted // highlight during tutorial
	}

	/// <summary>
	/// Last applied state. It starts at the enum default, disabled, so a first request for disabled
	/// is skipped and the objects keep their scene setup.
	/// </summary>
	private lineState currentState;

	/// <summary>
	/// Any previous marker is destroyed first, so calling twice with true leaves a single marker,
	/// and calling with false removes it.
	/// </summary>
	public void SetupFalseStart(bool on)
	{
		// destroy false start, if any
		if (falseStart)
		{
			Destroy(falseStart.gameObject);
			falseStart = null;
		}

		// setup visual
		if (on && falseStartPrefab)
		{
			falseStart                = Instantiate(falseStartPrefab, transform.position, transform.rotation);
			Vector3 pos               = falseStart.transform.position;
			// Places the marker at height zero, whatever the line's height.
			pos.y                    = 0.0f;
			falseStart.transform.position = pos;

			Vector3 rotation          = falseStart.transform.localRotation.eulerAngles;
			// Turns the marker half a turn about the vertical axis so it faces away from the
			// line's direction.
			falseStart.transform.localRotation = Quaternion.Euler(rotation.x, rotation.y - 180, rotation.z);
		}
	}

	public void SetupBuoys(Buoy first, Buoy second)
	{
        // Does nothing unless both buoys exist.
        if (first && second)
		{
            Vector3 dir               = second.transform.position - first.transform.position;
            Vector3 pos               = first.transform.position + dir * 0.5f;
            pos.y                    = 0.0f;
				
            transform.position        = pos;

			// LookAt aims the forward axis at the second buoy; zeroing pitch and roll afterwards
			// keeps the line level if the buoy heights differ.
			transform.LookAt(second.transform.position);

			Vector3 startLineEulerAngles = transform.eulerAngles;
			startLineEulerAngles.x = startLineEulerAngles.z = 0.0f;
			transform.localEulerAngles   = startLineEulerAngles;
			
            // Stretching the container's z by the distance makes a unit-long line span the buoys;
            // for example, buoys 40 apart give a z scale of 40.
            container.localScale      = new Vector3(1.0f, 1.0f, dir.magnitude);
            // Texture tiling follows the length so the stripes keep their size: a 40-unit line
            // tiles 20 times lengthwise and 0.5 across.
            Vector2 scale             = new Vector2(0.5f, dir.magnitude * 0.5f);
            endLineMesh.material.SetTextureScale("_MainTex", scale);
			m_raceIntroductionLineMesh.material.SetTextureScale("_MainTex", scale);

			// update radar icon
			if (radarIcon)
			{
				// For example, a 228-unit line with the default 114 gives an iconLengthScale of 2.
				float iconLengthScale = dir.magnitude / radarIconOriginalLength;
				// Reads the old y scale before it is overwritten, so the minimap default keeps the
				// previous value on that axis.
				float lastZScale      = radarIcon.localScale.y;
				// The x scale is divided by the container's z stretch, which gives 2/228 in the
				// example above.
				radarIcon.localScale  = new Vector3(
					1.0f / container.localScale.z * iconLengthScale,
					iconLengthScale,
					1.0f
				);

				MiniMapCameraObject map = radarIcon.GetComponentInChildren<MiniMapCameraObject>();
	            if (map != null)
	            {
	                map.FixedScaleAxis.X  = true;
	                map.FixedScaleAxis.Y  = false;
	                map.FixedScaleAxis.Z  = true;
	                map.DefaultScale      = new Vector3(radarIcon.localScale.x, lastZScale, 1.0f);
	            }
			}
		}
	}

	/// <summary>
	/// Applies a state's object visibility and line tint. Finished only swaps objects and leaves
	/// the tint as it was. Renderer.material gives this renderer its own material instance; a
	/// shader with _TintColor gets that property set, and any other gets its main colour.
	/// </summary>
	private void UpdateState(lineState state)
	{
		if (state == currentState) return;

		if (state == lineState.disabled) {
			startLine.SetActive(true);
			endLine.SetActive(false);
			startText.SetActive(false);
			finishText.SetActive(false);

			if (startLineMesh.material.HasProperty("_TintColor")) {
				startLineMesh.material.SetColor("_TintColor", colorDisabled);
			} else {
				startLineMesh.material.color = colorDisabled;
			}
		}
		else if (state == lineState.red) {
			startLine.SetActive(true);
			endLine.SetActive(false);
			startText.SetActive(true);
			finishText.SetActive(false);

			if (startLineMesh.material.HasProperty("_TintColor")) {
				startLineMesh.material.SetColor("_TintColor", colorRed);
			} else {
				startLineMesh.material.color = colorRed;
			}

			
		} else if ( state == lineState.start) {
			startLine.SetActive(true);
			endLine.SetActive(false);
			startText.SetActive(true);
			finishText.SetActive(false);

			if (startLineMesh.material.HasProperty("_TintColor")) {
				startLineMesh.material.SetColor("_TintColor", colorGreen);
			} else {
				startLineMesh.material.color = colorGreen;
			}
		} else if ( state == lineState.finished) {
			startLine.SetActive(false);
			endLine.SetActive(true);
			startText.SetActive(false);
			finishText.SetActive(true);
		} else if ( state == lineState.highlighted) {
			startLine.SetActive(true);
			endLine.SetActive(false);
			startText.SetActive(false);
			finishText.SetActive(false);

			if (startLineMesh.material.HasProperty("_TintColor")) {
				startLineMesh.material.SetColor("_TintColor", colorGreen);
			} else {
				startLineMesh.material.color = colorGreen;
			}
		}

		currentState = state;
	}


	/// <summary>
	/// Recomputes the state every frame. A running tutorial takes priority and disables or
	/// highlights the line. In a loaded gameplay scene during Racing, the default is start. A
	/// finished local user disables the line. A racing user sees start at leg 0, the finish line
	/// once LegIndex equals the leg count, and nothing in between; with 3 legs, 1 and 2 are
	/// disabled and 3 is finished. In any other case the line stays red, or is disabled once the
	/// race has finished.
	/// </summary>
	void Update ()
	{
		lineState state               = lineState.red;
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning)
		{
			if (TutorialManager.Instance.ShouldHideStartLine)
			{
				state                 = lineState.disabled;
			}
			else
			{
				state                 = lineState.highlighted;
			}
		}
		else if (Singleton<GameManager>.Instance.SceneController.IsInGameplayScene
			&& !Singleton<GameManager>.Instance.SceneController.IsLoading)
		{
			if (Singleton<GameplayManager>.Instance.RaceState == AlvaRen.Common.Protocol.RaceStateIDs.Racing)
			{
				// start line by default during the race
				state                = lineState.start;

				// if the local user is there
				if (Singleton<UsersManager>.Instance.LocalUser != null)
				{
					// if the local user is finished
					if (Singleton<UsersManager>.Instance.LocalUser.UserRuleState == AlvaRen.Common.Protocol.UserStateIDs.Finished)
					{
						state             = lineState.disabled;
					}
					// if the local user is racing
					else if (Singleton<UsersManager>.Instance.LocalUser.UserRuleState == AlvaRen.Common.Protocol.UserStateIDs.Racing)
					{
						state             = lineState.disabled;

						// show finish line if he is finished
						if (Singleton<UsersManager>.Instance.LocalUser.LegIndex == Singleton<GameplayManager>.Instance.LevelConfig.Course.Legs.Count)
							state         = lineState.finished;
						else if (Singleton<UsersManager>.Instance.LocalUser.LegIndex == 0)
							state         = lineState.start;
					}
				}
			}
			// if race is over, hide things
			else if (Singleton<GameplayManager>.Instance.RaceState == AlvaRen.Common.Protocol.RaceStateIDs.Finished)
			{
				state               = lineState.disabled;
			}
		}

		UpdateState(state);
	}

}
