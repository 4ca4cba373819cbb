/*
 * Tutorial step where the player must cross a center line between two forbidden side lines.
 * _StartScenario places guide arrows, then shows a panel whose completion callback, _OnPanelShown,
 * builds the three line colliders and only then calls base._StartScenario. With no panel, the
 * callback runs at once. Crossing the center line succeeds and reaching a side line fails;
 * whichever fires first wins, because both handlers ignore later calls. Success and _Reset both
 * remove the arrows and the colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateTutoFinishLine : StateTutoBase
{
	private GameObject m_startlineCollider;
	private GameObject m_forbiddenLeftCollider;
	private GameObject m_forbiddenRightCollider;
	private List<GameObject> m_arrows = new List<GameObject>();

	public StateTutoFinishLine(TutorialManager.StateData stateData, int index, int legIndex, TutorialManager manager) :
		base(stateData, index, legIndex, manager, null)
	{ }

	protected override void _StartScenario()
	{
		// This collider only gives the arrows their rotation; it reports nothing and is destroyed
		// once they are placed.
		GameObject col = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider"));

		StartLineCollision startLine = col.GetComponent<StartLineCollision>();
		startLine.Setup(StartLineCollision.Side.Center, m_manager.CurrentGameConfig.Course.Size, null);

		List<Vector3> startPos = Singleton<GameplayManager>.Instance.GetLegStartPositions(0);
		// A null or empty list of start positions for leg 0 leaves the state with no arrows
		// instead of throwing.
		int count = startPos?.Count ?? 0;
		for (int i = 0; i < count; i++)
		{
			GameObject arrow = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial/TutorialStartArrow"));
			if (arrow != null)
			{
				arrow.transform.position = startPos[i];
				// Arrows take the negated Y rotation that the temporary line computed in Setup,
				// read while it still exists.
				arrow.transform.eulerAngles = new Vector3(0, -startLine.RotationY, 0);
				m_arrows.Add(arrow);
			}
		}
		// Destroyed only after the loop, because every arrow reads RotationY from it.
		Destroy(col);

		if (TutorialPanel.Instance != null)
			TutorialPanel.Instance.Show(Singleton<TranslationManager>.Instance.Get("tutorial_finish_line_panel", defaultValue: "C'est la dernière ligne droite! Il est temps de passer la <color=#4bec09ff>ligne d'arrivée</color>"), _OnPanelShown, m_startDelayS, 0f);
		else
			_OnPanelShown();
	}

	private void _OnPanelShown()
	{
		float bassinSize = m_manager.CurrentGameConfig.Course.Size;

		// One loaded prefab feeds all three instances; the Side passed to Setup makes each one the
		// center, left or right line.
		Object objCol = Resources.Load("Prefabs/Tutorial/TutorialStartLineCollider");

		m_startlineCollider = (GameObject)Instantiate(objCol);
		StartLineCollision startLineLine = m_startlineCollider.GetComponent<StartLineCollision>();
		startLineLine.Setup(StartLineCollision.Side.Center, bassinSize, _OnStartLinePassed);

		m_forbiddenLeftCollider = (GameObject)Instantiate(objCol);
		StartLineCollision forbiddenLeftLine = m_forbiddenLeftCollider.GetComponent<StartLineCollision>();
		forbiddenLeftLine.Setup(StartLineCollision.Side.Left, bassinSize, _OnForbiddenZoneReached);

		m_forbiddenRightCollider = (GameObject)Instantiate(objCol);
		StartLineCollision forbiddenRightLine = m_forbiddenRightCollider.GetComponent<StartLineCollision>();
		forbiddenRightLine.Setup(StartLineCollision.Side.Right, bassinSize, _OnForbiddenZoneReached);
		base._StartScenario();
	}

	private void _OnStartLinePassed()
	{
		// This guard makes the outcome final: once success or failure is set, a later crossing
		// changes nothing.
		if (m_hasSucceeded || m_hasFailed)
			return;

		_RemoveArrows();

		if (m_startlineCollider != null)
		{
			Destroy(m_startlineCollider);
			m_startlineCollider = null;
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
		ShouldHideStartLine = true;
		ShouldHightLightStarLine = false;

		m_hasSucceeded = true;
	}

	private void _RemoveArrows()
	{
		// Tolerates a null list and entries that are already destroyed, so it can run from both
		// the success handler and _Reset.
		int count = m_arrows?.Count ?? 0;
		for (int i = 0; i < count; i++)
		{
			GameObject go = m_arrows[i];
			if (go != null)
			{
				Destroy(go);
			}
		}
		m_arrows?.Clear();
	}

	private void _OnForbiddenZoneReached()
	{
		if (m_hasSucceeded || m_hasFailed)
			return;

		m_hasFailed = true;
	}

	protected override void _Reset()
	{
		// A reset can come before the line is crossed, so it repeats the success cleanup to keep
		// the arrows and colliders from outliving the state.
		_RemoveArrows();
		if (m_startlineCollider != null)
		{
			Destroy(m_startlineCollider);
			m_startlineCollider = null;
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
		base._Reset();
	}
}
