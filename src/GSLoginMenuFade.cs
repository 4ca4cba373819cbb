using UnityEngine;

public class GSLoginMenuFade : FadeInOnEnable
{
	private bool m_shouldCheckLogin = true;

	/// <summary>
	/// Login checks run while m_shouldCheckLogin is set, which ShowExplicitly clears; otherwise this
	/// only falls through to the base update.
	/// </summary>
	protected override void Update()
	{
		if (!m_shouldCheckLogin)
		{
			base.Update();
			return;
		}

		if (m_isShowing)
		{
			GameManager gameManager = Singleton<GameManager>.Instance;
			SceneController sceneController = gameManager != null ? gameManager.SceneController : null;

			// Hides the fade once the Lobby scene is active and the player manager reports the
			// lobby as loaded.
			if (sceneController != null && sceneController.CurrentScene == "Lobby")
			{
				PlayerManager playerManager = Singleton<PlayerManager>.Instance;
				if (playerManager != null && playerManager.IsLobbyLoaded)
				{
					Hide();
				}
			}
		}

		base.Update();
	}

	public void ShowExplicitly()
	{
		m_shouldCheckLogin = false;
		// Reset first so that Show runs again even if the fade was already showing.
		m_isShowing = false;

		Show(false);
	}

	protected override void OnDestroy()
	{
		m_shouldCheckLogin = true;
		base.OnDestroy();
	}
}
