/*
 * Mission in which the player must reach a validation line at the course centre without entering
 * the zone around the AI boat. A start-line collider reports success. Three colliders on the AI
 * boat report failure: the hull and a front and rear axis. They are created by a coroutine that
 * waits for TutorialManager.Boat_IA_Accessor. The two outcome flags latch, so whichever of success
 * or failure comes first holds. _Reset destroys every collider this state created and hides its
 * tips.
 */
using System.Collections;
using UnityEngine;

using Object = UnityEngine.Object;
using StateData = TutorialManager.StateData;


public class StateTutoPrioUnderWindDownwindLeft : StateTutoBase
{
	/// <summary>
	/// All collider objects are owned by this state, and _Reset destroys them and clears the
	/// references.
	/// </summary>
	GameObject m_forbiddenBoatColliderFront;
	GameObject m_forbiddenBoatColliderRear;

	GameObject m_forbiddenBoatCollider;
	GameObject m_ValidatedBoatCollider;
	/// <summary>
	/// Destroyed and cleared by _OnHintSail or _Reset; _OnHintSail removes it so that the hint
	/// fires once.
	/// </summary>
	GameObject m_HintSailCollider;

	public StateTutoPrioUnderWindDownwindLeft(StateData stateData, int index, int legIndex, TutorialManager manager)
		: base(stateData, index, legIndex, manager, null, true) { }

	protected override void _StartScenario()
	{
		// The tip does not have a shown callback, so setup continues straight away.
		if (TutorialTipPrioUnderWindDownwindLeft.Instance)
		{
			TutorialTipPrioUnderWindDownwindLeft.Instance.Show(1.0f);
		}

		_OnPanelShown();
	}
	private void _OnPanelShown()
	{
		// The course size sets the extent of the validation line and of the two axis colliders.
		float bassinSize = this.m_manager.CurrentGameConfig.Course.Size;

		//Creation de la collider pour valider la mission
		m_ValidatedBoatCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));
		StartLineCollision startValidatedCollision = m_ValidatedBoatCollider.GetComponent<StartLineCollision>();
		startValidatedCollision.Setup(StartLineCollision.Side.Center, bassinSize, _OnLegValidated, legId: -1);

		// Runs on the manager's coroutine proxy, because this state is not a MonoBehaviour and
		// cannot start coroutines itself.
		m_manager.CoroutineProxy.StartCoroutine(_RegisterColliderOnIA());

		base._StartScenario();
	}
	IEnumerator _RegisterColliderOnIA()
	{
		// Waits one frame at a time until the AI boat has been published by the loading state's
		// CallWhenBoatSet.
		while (TutorialManager.Instance.Boat_IA_Accessor == null)
		{
			yield return new WaitForEndOfFrame();
		}

		float bassinSize = this.m_manager.CurrentGameConfig.Course.Size;

		//Creation de la collider 3 axes sur le bateau de l'IA pour bloquer le joueur
		m_forbiddenBoatCollider = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
		BoatIACollision forbiddenBoatCollision = m_forbiddenBoatCollider.GetComponent<BoatIACollision>();
		// The hull collider uses a fixed size of 50, while the front and rear axis colliders span
		// the course size.
		forbiddenBoatCollision.Setup(BoatIACollision.Type.BOAT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, 50);

		m_forbiddenBoatColliderFront = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
		BoatIACollision forbiddenBoatCollisionFront = m_forbiddenBoatColliderFront.GetComponent<BoatIACollision>();
		forbiddenBoatCollisionFront.Setup(BoatIACollision.Type.AXIS_FRONT, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, bassinSize);

		m_forbiddenBoatColliderRear = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialBoatIACollider"));
		BoatIACollision forbiddenBoatCollisionRear = m_forbiddenBoatColliderRear.GetComponent<BoatIACollision>();
		forbiddenBoatCollisionRear.Setup(BoatIACollision.Type.AXIS_REAR, TutorialManager.Instance.Boat_IA_Accessor, _OnForbiddenZoneReached, bassinSize);
	}

	private void _OnForbiddenZoneReached()
	{
		// Once either outcome is set, later hits are ignored, so validating and then touching the
		// zone still counts as success.
		if (m_hasSucceeded || m_hasFailed) { return; }
		UnityEngine.Debug.LogWarning("Error mission, forbidden zone reached");
		m_hasFailed = true;
	}

	private void _OnLegValidated()
	{
		// Same latch as above: the first outcome wins.
		if (m_hasSucceeded || m_hasFailed) { return; }
		m_hasSucceeded = true;

		if (TutorialHightlightGreenThumb.Instance)
		{
			TutorialHightlightGreenThumb.Instance.Show();
		}
	}

	private void _OnHintSail()
	{
		UnityEngine.Debug.LogWarning("hint sail");

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.Show(1.0f);
		}

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.OrderPressButton(true);
		}

		if (TutorialTipGoAroundFrontUpwind.Instance)
		{
			TutorialTipGoAroundFrontUpwind.Instance.Hide();
		}

		// The coroutine waits for the player to switch to the gennaker, then swaps the tips back.
		m_manager.CoroutineProxy.StartCoroutine(_HideHintSail());

		if (m_HintSailCollider != null)
		{
			Object.Destroy(m_HintSailCollider);
			m_HintSailCollider = null;
		}
	}

	IEnumerator _HideHintSail()
	{
		// Both the entry check and the check inside the loop stop the wait as soon as the mission
		// ends.
		if (m_hasSucceeded || m_hasFailed) { yield break; }

		// Polls the local user's displayed sail state each frame until the gennaker is up.
		while (Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState.Sails.IsInGennaker == false)
		{
			if (m_hasSucceeded || m_hasFailed) { yield break; }
			yield return new WaitForEndOfFrame();
		}

		//Affiche le vert
		TutorialHightlightGreenThumb.Instance.Show();

		if (TutorialTipGoAroundFrontUpwind.Instance)
		{
			TutorialTipGoAroundFrontUpwind.Instance.Show(1.0f);
		}

		if (TutorialTipChangeSail.Instance)
		{
			TutorialTipChangeSail.Instance.Hide();
		}
	}

	protected override void _Reset()
	{
		// Each object is destroyed only if it still exists and is then set to null, so a second
		// reset does nothing.
		if (m_forbiddenBoatCollider != null)
		{
			Object.Destroy(m_forbiddenBoatCollider);
			m_forbiddenBoatCollider = null;
		}
		if (m_forbiddenBoatColliderRear != null)
		{
			Object.Destroy(m_forbiddenBoatColliderRear);
			m_forbiddenBoatColliderRear = null;
		}
		if (m_forbiddenBoatColliderFront != null)
		{
			Object.Destroy(m_forbiddenBoatColliderFront);
			m_forbiddenBoatColliderFront = null;
		}
		if (m_ValidatedBoatCollider != null)
		{
			Object.Destroy(m_ValidatedBoatCollider);
			m_ValidatedBoatCollider = null;
		}
		if (m_HintSailCollider != null)
		{
			Object.Destroy(m_HintSailCollider);
			m_HintSailCollider = null;
		}

		if (TutorialHightlightControls.Instance != null)
		{
			TutorialHightlightControls.Instance.Hide();
		}

		if (TutorialTipPrioUnderWindDownwindLeft.Instance)
		{
			TutorialTipPrioUnderWindDownwindLeft.Instance.Hide();
		}

		// The base reset runs last, after this state's objects and tips are cleaned up.
		base._Reset();
	}
}
