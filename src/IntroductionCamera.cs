using System.Collections;
using UnityEngine;
using AlvaRen.Common.Protocol;

/// <summary>
/// Race introduction: before the start, an arrow travels once along the race track while the
/// player camera follows it (PlayerCameraController targets ArrowTransform while the introduction
/// runs). The buoys of the leg the arrow is on are shown through GameplayManager, and the wind
/// overlay plays meanwhile. It does not run during a tutorial or once the race is on.
/// </summary>
public class IntroductionCamera : MonoBehaviour
{
	[SerializeField] private Transform m_arrowTransform;
	[Tooltip("Arrow speed along the track, in world units per second")]
	[SerializeField] private float m_speed = 80f;
	[SerializeField] private float m_startDelayS = 1f;
	[SerializeField] private bool m_shouldPlayOnStart = true;

	private Coroutine m_introduction;

	public bool IsIntroductionRunning { get; private set; }

	public Transform ArrowTransform
	{
		get { return m_arrowTransform; }
	}

	private IEnumerator Start()
	{
		if (!m_shouldPlayOnStart || m_arrowTransform == null)
		{
			yield break;
		}

		yield return new WaitUntil(() => {
			GameplayManager gameplayManager = GameplayManager.Instance;
			return gameplayManager != null && gameplayManager.LevelConfigLoaded;
		});
		yield return new WaitForSeconds(m_startDelayS);

		if (_ShouldSkip())
		{
			yield break;
		}

		GameplayManager.RaceTrack raceTrack = GameplayManager.Instance.GetRaceTrack();
		if (raceTrack.Count < 2)
		{
			yield break;
		}

		m_introduction = StartCoroutine(_Play(raceTrack));
	}

	/// <summary>
	/// Ends the introduction at once and gives the buoys back their race state.
	/// </summary>
	public void ForceStop()
	{
		if (m_introduction != null)
		{
			StopCoroutine(m_introduction);
			m_introduction = null;
		}
		if (!IsIntroductionRunning)
		{
			return;
		}

		IsIntroductionRunning = false;
		if (WindRaceIntroduction.Instance != null)
		{
			WindRaceIntroduction.Instance.Stop();
		}
		if (GameplayManager.Instance != null)
		{
			GameplayManager.Instance.OnIntroductionUpdate(-1);
		}
	}

	private bool _ShouldSkip()
	{
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsRunning)
		{
			return true;
		}
		return GameplayManager.Instance == null || GameplayManager.Instance.RaceState >= RaceStateIDs.Racing;
	}

	private IEnumerator _Play(GameplayManager.RaceTrack raceTrack)
	{
		IsIntroductionRunning = true;
		if (WindRaceIntroduction.Instance != null)
		{
			WindRaceIntroduction.Instance.Play();
		}

		int legIndex = -1;
		m_arrowTransform.position = raceTrack.waypoints[0].worldPos;
		for (int i = 1; i < raceTrack.Count; i++)
		{
			GameplayManager.RaceWaypoint waypoint = raceTrack.waypoints[i];
			if (waypoint.legIndex != legIndex)
			{
				legIndex = waypoint.legIndex;
				GameplayManager.Instance.OnIntroductionUpdate(legIndex);
			}

			Vector3 direction = waypoint.worldPos - m_arrowTransform.position;
			direction.y = 0f;
			if (direction.sqrMagnitude > 0f)
			{
				m_arrowTransform.rotation = Quaternion.LookRotation(direction);
			}

			while (m_arrowTransform.position != waypoint.worldPos)
			{
				if (_ShouldSkip())
				{
					m_introduction = null;
					ForceStop();
					yield break;
				}
				m_arrowTransform.position = Vector3.MoveTowards(m_arrowTransform.position, waypoint.worldPos, m_speed * Time.deltaTime);
				yield return null;
			}
		}

		m_introduction = null;
		ForceStop();
	}
}
