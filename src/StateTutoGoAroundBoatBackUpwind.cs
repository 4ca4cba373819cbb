/*
 * Tutorial step that succeeds on crossing a center start-line collider and fails on touching the
 * BOAT or AXIS_FRONT collider on the Boat_IA_Accessor boat. The line collider is built at start. A
 * coroutine waits frame by frame for the boat and then adds the two boat colliders, after
 * base._StartScenario has already run. The first outcome wins, success also shows the green thumb,
 * and _Reset destroys every collider and hides the back-upwind tip.
 */
using System.Collections;
using UnityEngine;

public class StateTutoGoAroundBoatBackUpwind : StateTutoBase
{
	private GameObject m_forbiddenBoatColliderFront;
	private GameObject m_forbiddenBoatCollider;
	private GameObject m_ValidatedBoatCollider;
	private GameObject m_HintSailCollider;

	public StateTutoGoAroundBoatBackUpwind(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		if (TutorialTipGoAroundBackUpwind.Instance)
		{
			TutorialTipGoAroundBackUpwind.Instance.Show(1f);
		}

		_OnPanelShown();
	}

	private void _OnPanelShown()
	{
		float bassinSize = m_manager.CurrentGameConfig.Course.Size;

		m_ValidatedBoatCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
		StartLineCollision startLineLine = m_ValidatedBoatCollider.GetComponent<StartLineCollision>();
		// Here the center line validates the leg instead of failing it, and it is set up with -2
		// instead of the 2 used in the go-around step.
		startLineLine.Setup(StartLineCollision.Side.Center, bassinSize, _OnLegValidated, -2);

		m_manager.CoroutineProxy.StartCoroutine(_RegisterColliderOnIA());

		base._StartScenario();
	}

	private IEnumerator _RegisterColliderOnIA()
	{
		// No timeout: while Boat_IA_Accessor stays null, the step has only the line collider and
		// cannot fail.
		while (TutorialManager.Instance.Boat_IA_Accessor == null)
		{
			yield return new WaitForEndOfFrame();
		}
		float bassinSize = m_manager.CurrentGameConfig.Course.Size;

		m_forbiddenBoatCollider = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
		BoatIACollision forbiddenBoatCollision = m_forbiddenBoatCollider.GetComponent<BoatIACollision>();
		forbiddenBoatCollision.Setup(BoatIACollision.Type.BOAT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, 50f);

		m_forbiddenBoatColliderFront = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
		BoatIACollision forbiddenBoatCollisionFront = m_forbiddenBoatColliderFront.GetComponent<BoatIACollision>();
		// Both boat colliders fail the step: BOAT is given 50 and AXIS_FRONT is given the course
		// size.
		forbiddenBoatCollisionFront.Setup(BoatIACollision.Type.AXIS_FRONT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, bassinSize);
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

		// The green thumb is shown only after success is recorded, and is skipped when its
		// instance is missing.
		if (TutorialHightlightGreenThumb.Instance)
		{
			TutorialHightlightGreenThumb.Instance.Show();
		}
	}

	/// <summary>
	/// Same hint flow as the go-around step, with the back-upwind tip in place of the go-around
	/// tip.
	/// </summary>
	private void _OnHintSail()
	{
		Debug.LogWarning("hint sail");

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.Show(1f);
		}

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.OrderPressButton(true);
		}

		if (TutorialTipGoAroundBackUpwind.Instance)
		{
			TutorialTipGoAroundBackUpwind.Instance.Hide();
		}
		m_manager.CoroutineProxy.StartCoroutine(_HideHintSail());

		if (m_HintSailCollider != null)
		{
			Destroy(m_HintSailCollider);
			m_HintSailCollider = null;
		}
	}

	private IEnumerator _HideHintSail()
	{
		if (m_hasSucceeded || m_hasFailed)
			yield break;

		// Checks at the end of each frame until the displayed sails report IsInGennaker, and
		// leaves early once success or failure is set.
		while (!Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker)
		{
			if (m_hasSucceeded || m_hasFailed)
				yield break;

			yield return new WaitForEndOfFrame();
		}

		TutorialHightlightGreenThumb.Instance.Show();

		if (TutorialTipGoAroundBackUpwind.Instance)
		{
			TutorialTipGoAroundBackUpwind.Instance.Show(1f);
		}

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.Hide();
		}
	}

	protected override void _Reset()
	{
		if (m_forbiddenBoatCollider != null)
		{
			Destroy(m_forbiddenBoatCollider);
			m_forbiddenBoatCollider = null;
		}
		if (m_forbiddenBoatColliderFront != null)
		{
			Destroy(m_forbiddenBoatColliderFront);
			m_forbiddenBoatColliderFront = null;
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

		if (TutorialTipGoAroundBackUpwind.Instance)
		{
			TutorialTipGoAroundBackUpwind.Instance.Hide();
		}


		base._Reset();
	}
}
