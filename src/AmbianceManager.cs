using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Services.GameSparks;

/// <summary>
/// Sets up the gameplay scene's ambiance: once the level config is loaded, the prefab whose id
/// matches the current challenge's ambiance is placed in the world. IsLoaded turns true when that
/// is done, also when the challenge asks for none or for an unknown one, so the scene fade-in
/// never waits forever.
/// </summary>
public class AmbianceManager : Singleton<AmbianceManager>
{
	[Serializable]
	public class Ambiance
	{
		public string Id;
		public GameObject Prefab;
	}

	[SerializeField] private Transform m_worldParent;
	[SerializeField] private List<Ambiance> m_ambiances = new List<Ambiance>();

	public bool IsLoaded { get; private set; }

	protected override void OnAwake()
	{
		IsLoaded = false;
	}

	private IEnumerator Start()
	{
		yield return new WaitUntil(() => {
			var gameplayManager = Singleton<GameplayManager>.Instance;
			return gameplayManager != null && gameplayManager.LevelConfigLoaded;
		});

		Challenge? challenge = Singleton<GameplayManager>.Instance.GetCurrentChallenge();
		AmbiancePreset preset = challenge.HasValue ? challenge.Value.ambiance : new AmbiancePreset();
		if (preset.IsSet)
		{
			Ambiance ambiance = m_ambiances.Find(a => a != null && a.Id == preset._id);
			if (ambiance != null && ambiance.Prefab != null)
			{
				Instantiate(ambiance.Prefab, Vector3.zero, Quaternion.identity, m_worldParent);
			}
			else
			{
				Debug.LogWarningFormat("Ambiance {0} not found, the scene keeps its default ambiance".ColorTo("f2ad24"), preset);
			}
		}

		IsLoaded = true;
	}
}
