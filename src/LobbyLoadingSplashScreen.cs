/*
 * Shows its child canvas only while the scene controller reports that the previous scene is still
 * loading; in every other case it calls Singleton Destroy.
 */
using UnityEngine;

public class LobbyLoadingSplashScreen : Singleton<LobbyLoadingSplashScreen>
{
	protected override void OnAwake()
	{
		// Passing true finds the canvas even when it is inactive; hiding it first means every
		// early return leaves it hidden.
		this.m_canvas = base.GetComponentInChildren<Canvas>(true);
		this.m_canvas.gameObject.SetActive(false);
		GameManager instance = Singleton<GameManager>.Instance;
		if (instance == null)
		{
			Singleton<LobbyLoadingSplashScreen>.Destroy();
			return;
		}
		SceneController sceneController = instance.SceneController;
		if (sceneController == null)
		{
			Singleton<LobbyLoadingSplashScreen>.Destroy();
			return;
		}
		if (!sceneController.IsPreviousSceneLoading)
		{
			Singleton<LobbyLoadingSplashScreen>.Destroy();
			return;
		}
		this.m_canvas.gameObject.SetActive(true);
	}

	private Canvas m_canvas;
}
