/*
 * Tutorial step that succeeds through an IN_FRONT collider on the Boat_IA_Accessor boat. It fails
 * on touching any of three start-line colliders or the BOAT collider on that boat. _StartScenario
 * shows the go-around tip and builds the start-line colliders right away. A coroutine on the
 * manager's CoroutineProxy then waits for the boat before adding its two colliders.
 * base._StartScenario runs before that coroutine finishes, so the boat colliders can arrive frames
 * later. The first outcome to fire is kept, and _Reset destroys every collider and hides the
 * go-around tip and the controls highlight.
 */
using System.Collections;
using UnityEngine;

public class StateTutoGoAroundBoat : StateTutoBase
{
	private const float MIN_DIR_INPUT_TIME_TO_PASS = 3;
	private const float MIN_ANGLE_DONE_TO_PASS = 45;

	private GameObject m_forbiddenCenterCollider;
	private GameObject m_forbiddenLeftCollider;
	private GameObject m_forbiddenRightCollider;
	private GameObject m_forbiddenBoatCollider;
	private GameObject m_ValidatedBoatCollider;
	private GameObject m_HintSailCollider;

	public StateTutoGoAroundBoat(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		if (TutorialTipGoAround.Instance)
		{
			TutorialTipGoAround.Instance.Show(1f);
		}

		_OnPanelShown();
	}

	private void _OnPanelShown()
	{
		float bassinSize = m_manager.CurrentGameConfig.Course.Size;

		// Unlike the finish-line step, the center line here is forbidden too, so reaching any of
		// the three lines fails the step.
		m_forbiddenCenterCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
		StartLineCollision forbiddenCenterLine = m_forbiddenCenterCollider.GetComponent<StartLineCollision>();
		forbiddenCenterLine.Setup(StartLineCollision.Side.Center, bassinSize, _OnForbiddenZoneReached, 2);

		m_forbiddenLeftCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
		StartLineCollision forbiddenLeftLine = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
		forbiddenLeftLine.Setup(StartLineCollision.Side.Left, bassinSize, _OnForbiddenZoneReached, 2);

		m_forbiddenRightCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
		StartLineCollision forbiddenRightLine = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
		forbiddenRightLine.Setup(StartLineCollision.Side.Right, bassinSize, _OnForbiddenZoneReached, 2);

		// Started before the base start, so the wait for the boat begins at once; it checks again
		// at the end of each frame.
		m_manager.CoroutineProxy.StartCoroutine(_RegisterColliderOnIA());

		base._StartScenario();
	}

	private IEnumerator _RegisterColliderOnIA()
	{
		// Loops with no time limit while Boat_IA_Accessor is null, so the boat colliders exist
		// only once the boat does.
		while (TutorialManager.Instance.Boat_IA_Accessor == null)
		{
			yield return new WaitForEndOfFrame();
		}
		float bassinSize = m_manager.CurrentGameConfig.Course.Size;

		m_forbiddenBoatCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
		BoatIACollision forbiddenBoatCollision = m_forbiddenBoatCollider.GetComponent<BoatIACollision>();
		// The BOAT collider gets 50 and fails the step; the IN_FRONT collider below gets the
		// course size and succeeds it.
		forbiddenBoatCollision.Setup(BoatIACollision.Type.BOAT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, 50f);

		m_ValidatedBoatCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
		BoatIACollision validateBoatCollision = m_ValidatedBoatCollider.GetComponent<BoatIACollision>();
		validateBoatCollision.Setup(BoatIACollision.Type.IN_FRONT, TutorialManager.Instance.Boat_IA_Accessor, _OnLegValidated, bassinSize);
	}

	private void _OnForbiddenZoneReached()
	{
		if (m_hasSucceeded || m_hasFailed)
			return;

		Debug.LogWarning("Error mission, forbidden zone reached");

		m_hasFailed = true;
	}

	private void _OnLegValidated()
	{
		if (m_hasSucceeded || m_hasFailed)
			return;

		m_hasSucceeded = true;
	}

	/// <summary>
	/// Swaps the go-around tip for the change-sail tip with its press-button order, starts the
	/// coroutine that swaps them back, and destroys the hint collider.
	/// </summary>
	private void _OnHintSail()
	{
		Debug.LogWarning("hint sail");

		if(TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.Show(1f);
		}

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.OrderPressButton(true);
		}

		if (TutorialTipGoAround.Instance)
		{
			TutorialTipGoAround.Instance.Hide();
		}
		m_manager.CoroutineProxy.StartCoroutine(_HideHintSail());

		if (m_HintSailCollider != null)
		{
			Destroy(m_HintSailCollider);
			m_HintSailCollider = null;
		}
	}

	/// <summary>
	/// Does nothing if the outcome is already set. Otherwise it checks at the end of each frame
	/// until the local user's displayed sails report IsInGennaker, giving up if success or failure
	/// arrives meanwhile, then shows the green thumb and brings the go-around tip back.
	/// </summary>
	private IEnumerator _HideHintSail()
	{
		if (m_hasSucceeded || m_hasFailed)
			yield break;

		while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
		{
			if (m_hasSucceeded || m_hasFailed)
				yield break;

			yield return new WaitForEndOfFrame();
		}

		TutorialHightlightGreenThumb.Instance.Show();

		if (TutorialTipGoAround.Instance)
		{
			TutorialTipGoAround.Instance.Show(1f);
		}

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.Hide();
		}
	}

	protected override void _Reset()
	{
		if (m_forbiddenCenterCollider != null)
		{
			Destroy(m_forbiddenCenterCollider);
			m_forbiddenCenterCollider = null;
		}
		if (m_forbiddenLeftCollider != null)
		{
			Destroy(m_forbiddenLeftCollider);
			m_forbiddenLeftCollider = null;
		}
		if (m_forbiddenRightCollider != null)
		{
			Destroy(m_forbiddenRightCollider);
			m_forbiddenRightCollider = null;
		}
		if (m_forbiddenBoatCollider != null)
		{
			Destroy(m_forbiddenBoatCollider);
			m_forbiddenBoatCollider = null;
		}
		if (m_ValidatedBoatCollider != null)
		{
			Destroy(m_ValidatedBoatCollider);
			m_ValidatedBoatCollider = null;
		}
		if (m_HintSailCollider != null)
		{
			Destroy(m_HintSailCollider);
			m_HintSailCollider = null;
		}
		if (TutorialHightlightControls.Instance != null)
			TutorialHightlightControls.Instance.Hide();

		if (TutorialTipGoAround.Instance)
		{
			TutorialTipGoAround.Instance.Hide();
		}


		base._Reset();
	}
}
