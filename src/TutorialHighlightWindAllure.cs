/*
 * Drives a tutorial wind-rose overlay for the local boat: it pulses the main windsock, rotates a
 * target-sector marker to the requested point of sail, can recolor the matching sector labels,
 * blinks the limited background near head-to-wind, and swaps the main and mini windsock by
 * heading. OnEnable registers the static Instance and resets the tack hint and target. Other code
 * then calls SetDisplayMode, SetTargetedAllure, ClearTargetedAllure or HintTack, and Update reads
 * the local user's displayed boat heading every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class TutorialHighlightWindAllure : MonoBehaviour
{
	[SerializeField] float m_delayS = 0.1f;
	/// <summary>
	/// Each half of the windsock pulse lasts m_timeWithoutDelay - m_delayS seconds, 0.5 - 0.1 = 0.4
	/// s with the defaults.
	/// </summary>
	[SerializeField] float m_timeWithoutDelay = 0.5f;
	[SerializeField] Transitions.Type m_transitionTypeSetting = Transitions.Type.easeInOut;
	[SerializeField] GameObject m_WindSockRotate;
	[SerializeField] GameObject m_WindSockMain;
	[SerializeField] GameObject m_WindSockMini;
	[SerializeField] GameObject m_targetedAllure = null;
	/// <summary>
	/// Target sector read by Update every frame; AUTO snaps the marker to the heading rounded to
	/// the nearest 45 degrees.
	/// </summary>
	[SerializeField] targetAllure m_missionAllure = targetAllure.NONE;
	[SerializeField] GameObject BGFull;
	[SerializeField] GameObject BG_limited;
	[SerializeField] GameObject BG_limitedBlink;
	[SerializeField] GameObject TextAlluresBottom;
	[SerializeField] GameObject ArrowKeysAlluresBottom;

	[SerializeField] GameObject TackLeft;
	[SerializeField] GameObject TackLeftON;
	[SerializeField] GameObject TackRight;
	[SerializeField] GameObject TackRightON;
	[SerializeField] GameObject TextHoldKey;

	/// <summary>
	/// Starts as FULL, the enum's first value, until SetDisplayMode is called; Start reapplies
	/// whatever it holds.
	/// </summary>
	displayAllureType modeDisplayed;

	[SerializeField] Color m_colorToUseWhenUsed = Color.green;
	/// <summary>
	/// When true, Update paints the labels of the sector the marker points at; nothing here
	/// restores their color, so painted sectors stay painted.
	/// </summary>
	public bool ColorSectorWhenUsed = false;
	[SerializeField] List<TextMeshProUGUI> TextListFront;
	[SerializeField] List<TextMeshProUGUI> TextListPres;
	[SerializeField] List<TextMeshProUGUI> TextListTravers;
	[SerializeField] List<TextMeshProUGUI> TextListLargue;
	[SerializeField] List<TextMeshProUGUI> TextListArriere;

	public enum targetAllure
	{
		NONE,
		FRONT,
		PRES,
		TRAVERS,
		LARGUE,
		ARRIERE,
		AUTO
	}

	public enum tackDirectionType
	{
		NONE,
		LEFT,
		RIGHT
	}

	private Tween m_bumpTween;

	public enum displayAllureType
	{
		FULL,
		LIMITED
	}

	public static TutorialHighlightWindAllure Instance { get; private set; }

	void OnEnable()
	{
		Instance = this;
		HintTack(tackDirectionType.NONE);
		SetTargetedAllure(targetAllure.NONE);
		StartTween();
	}

	/// <summary>
	/// Snaps the main windsock to scale 1.3 and queues a shrink back to 1 after m_delayS; Update
	/// queues the growing half when this one ends.
	/// </summary>
	private void StartTween()
	{
		_UpdateBumpImage(1.3f);
		m_bumpTween = new Tween(gameObject);
		m_bumpTween.TweenFunctionFloat(_UpdateBumpImage, 1.3f, 1f, m_transitionTypeSetting, m_timeWithoutDelay - m_delayS, m_delayS);
	}

	private void _UpdateBumpImage(float ratio)
	{
		m_WindSockMain.transform.localScale = new Vector3(ratio, ratio, ratio);
	}

	void OnDisable()
	{
		Instance = null;
	}

	/// <summary>
	/// The blink background is always switched off, so a mode change starts from the plain limited
	/// background; the bottom labels show only in FULL.
	/// </summary>
	public void SetDisplayMode(displayAllureType value)
	{
		modeDisplayed = value;
		BGFull.SetActive(modeDisplayed == displayAllureType.FULL);
		BG_limited.SetActive(modeDisplayed == displayAllureType.LIMITED);
		BG_limitedBlink.SetActive(false);
		TextAlluresBottom.SetActive(modeDisplayed == displayAllureType.FULL);
	}

	public void SetTargetedAllure(targetAllure value)
	{
		m_missionAllure = value;
		m_targetedAllure.SetActive(!(m_missionAllure == targetAllure.NONE));
	}
	/// <summary>
	/// Both tack arrows first return to their idle graphics and the hold-key text is hidden, then
	/// only the requested side is lit; NONE leaves both idle.
	/// </summary>
	public void HintTack(tackDirectionType value)
	{
		TackLeft.SetActive(true);
		TackLeftON.SetActive(false);
		TackRight.SetActive(true);
		TackRightON.SetActive(false);
		TextHoldKey.SetActive(false);

		if (value == tackDirectionType.LEFT)
		{
			TackLeft.SetActive(false);
			TackLeftON.SetActive(true);
			TextHoldKey.SetActive(true);
		}
		else if (value == tackDirectionType.RIGHT)
		{
			TackRight.SetActive(false);
			TackRightON.SetActive(true);
			TextHoldKey.SetActive(true);
		}

	}

	public void ClearTargetedAllure()
	{
		m_missionAllure = targetAllure.NONE;
		m_targetedAllure.SetActive(false);
	}

	/// <summary>
	/// Replaces the tween built by OnEnable's StartTween with a new Tween on the same object.
	/// </summary>
	void Start()
	{
		SetTargetedAllure(targetAllure.NONE);
		SetDisplayMode(modeDisplayed);
		m_bumpTween = new Tween(gameObject);
	}

	void Update()
	{

		// When the tween's Update returns false, the next half is queued: at or below scale 1 the
		// sock grows from 1 to 1.3 after a longer delay of m_delayS + m_timeWithoutDelay (0.6 s by
		// default), otherwise StartTween snaps it to 1.3 and shrinks it again.
		if (!m_bumpTween.Update())
		{
			if (m_WindSockMain.transform.localScale.x <= 1f)
			{
				m_bumpTween.TweenFunctionFloat(_UpdateBumpImage, 1f, 1.3f, m_transitionTypeSetting, (m_timeWithoutDelay - m_delayS), m_delayS + m_timeWithoutDelay);
			}
			else
			{
				StartTween();
			}
		}

		AlvaRen.Common.BoatState displayedState = default;
		bool isLocalSailingPortSide = false;
		if (Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null)
		{
			displayedState = (Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState);
			// A negative heading is treated as sailing on the port side; with no local user this
			// stays false.
			isLocalSailingPortSide = displayedState.Rotation.HeadingDegrees < 0;
		}

		switch (m_missionAllure)
		{
			case targetAllure.FRONT:
				m_targetedAllure.transform.localRotation = Quaternion.Euler(0, 0, 0);
				break;
			case targetAllure.PRES:
				// Port side mirrors the marker: PRES gives 315 degrees on port and 45 on
				// starboard, just as TRAVERS gives 270 or 90 and LARGUE 225 or 135.
				m_targetedAllure.transform.localRotation = Quaternion.Euler(0, 0, isLocalSailingPortSide ? -45 + 360 : 45);
				break;

			case targetAllure.TRAVERS:
				m_targetedAllure.transform.localRotation = Quaternion.Euler(0, 0, isLocalSailingPortSide ? -90 + 360 : 90);
				break;

			case targetAllure.LARGUE:
				m_targetedAllure.transform.localRotation = Quaternion.Euler(0, 0, isLocalSailingPortSide ? -135 + 360 : 135);
				break;
			case targetAllure.ARRIERE:
				m_targetedAllure.transform.localRotation = Quaternion.Euler(0, 0, 180);
				break;

			case targetAllure.AUTO:
				if (Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null && Singleton<UsersManager>.Instance.LocalUser.BoatData != null && Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState != null)
				{
					// Heading is snapped to the nearest 45-degree step, e.g. -100 gives
					// round(-2.22) * 45 = -90, which reads back as z 270.
					m_targetedAllure.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Round(Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees / 45f) * 45);
				}
				break;
		}

		if (ColorSectorWhenUsed)
		{
			// Unity reports the z angle in the 0..360 range, so each mirrored pair (45/315,
			// 90/270, 135/225) maps to one label list; 0 matches no case.
			switch (Mathf.Abs(Mathf.RoundToInt(m_targetedAllure.transform.localRotation.eulerAngles.z)))
			{
				case 45:
				case 315:
					foreach (var item in TextListPres)
					{
						item.color = m_colorToUseWhenUsed;
					}
					break;

				case 90:
				case 270:
					foreach (var item in TextListTravers)
					{
						item.color = m_colorToUseWhenUsed;
					}
					break;

				case 135:
				case 225:
					foreach (var item in TextListLargue)
					{
						item.color = m_colorToUseWhenUsed;
					}
					break;

				case 180:
					foreach (var item in TextListArriere)
					{
						item.color = m_colorToUseWhenUsed;
					}
					break;
			}
		}

		// Visibility is recomputed from the angle every frame, overriding what SetTargetedAllure
		// or ClearTargetedAllure set: a marker pointing straight ahead is hidden, any other angle
		// is shown.
		if (Mathf.Abs(Mathf.RoundToInt(m_targetedAllure.transform.localRotation.eulerAngles.z)) == 0)
		{
			m_targetedAllure.SetActive(false);
		}
		else
		{
			m_targetedAllure.SetActive(true);
		}

		if (modeDisplayed == displayAllureType.LIMITED)
		{
			// Within 22.5 degrees either side of head-to-wind, the limited background and its
			// blink twin swap every 0.5 s; Mathf.Repeat keeps the overshoot so the rhythm doesn't
			// drift.
			if (Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null && Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees < 22.5f && Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees > -22.5f)
			{
				m_delayFlashHeadWind += Time.deltaTime;

				if (m_delayFlashHeadWind >= valueMaxFlashHeadWind)
				{
					m_delayFlashHeadWind = Mathf.Repeat(m_delayFlashHeadWind, valueMaxFlashHeadWind);
					BG_limited.SetActive(!BG_limited.activeSelf);
					BG_limitedBlink.SetActive(!BG_limitedBlink.activeSelf);
				}
			}
			else
			{
				// Leaving the head-to-wind zone resets the timer and restores the plain background
				// if the blink one was showing.
				m_delayFlashHeadWind = 0;
				if (BG_limitedBlink.activeSelf)
				{
					BG_limited.SetActive(true);
					BG_limitedBlink.SetActive(false);
				}

			}
		}

		if (Singleton<UsersManager>.Instance != null && Singleton<UsersManager>.Instance.LocalUser != null)
		{
			// The main sock shows in FULL, or in LIMITED while the heading is strictly inside
			// ±112.5 degrees; the mini sock covers the rest of LIMITED, so exactly one is enabled
			// in LIMITED.
			m_WindSockMain.GetComponent<Image>().enabled = modeDisplayed == displayAllureType.FULL || (modeDisplayed == displayAllureType.LIMITED && (Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees < 112.5f && Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees > -112.5f));
			m_WindSockMini.GetComponent<Image>().enabled = modeDisplayed == displayAllureType.LIMITED && ((Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees >= 112.5f || Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees <= -112.5f));
			// The rose turns with the heading plus 90 degrees, e.g. heading 0 gives z 90.
			m_WindSockRotate.transform.localEulerAngles = new Vector3(0, 0, Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Rotation.HeadingDegrees + 90);
		}
	}

	/// <summary>
	/// Seconds accumulated while near head-to-wind in LIMITED mode; wraps at valueMaxFlashHeadWind.
	/// </summary>
	float m_delayFlashHeadWind = 0;
	const float valueMaxFlashHeadWind = .5f;
}
