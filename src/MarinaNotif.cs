/*
 * Shows a marina badge for boat upgrades, polling BoatsListManager on enable and then once per
 * wall-clock second from Update. The badge shows a ready icon or a running icon, and is hidden
 * when neither bit is set. It bumps whenever the shown state changes, with a ding when it becomes
 * ready. Start separately waits for the lobby to load. After a gameplay scene, it shows a helper
 * and hides the palmares button when the boats' levels sum to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MarinaNotif : MonoBehaviour
{
	#region Attributes
	[SerializeField] private GameObject m_displayContainer;
	[SerializeField] private GameObject m_iconUpgradeRunningContainer;
	[SerializeField] private GameObject m_iconUpgradeReadyContainer;
	[SerializeField] private Bump m_bumpAnim;
	[SerializeField] private GameObject marinaHelper;
	[SerializeField] private GameObject palmaresButton;

	/// <summary>
	/// Last polled Unix second; Update refreshes only when it changes.
	/// </summary>
	private long m_prevTS;
	/// <summary>
	/// State last shown, compared against the new one to detect changes.
	/// </summary>
	private BoatsListManager.UpgradeStatus m_prevUpgradeStatus = BoatsListManager.UpgradeStatus.None;
	#endregion	// Attributes

	#region Methods
	#region Unity_Event
	private void OnEnable()
	{
		m_prevTS = TimeUtils.UnixTimeStampNowInSecs;
		_UpdateNotif();
	}

	private IEnumerator Start()
	{
		// The helper stays hidden until the lobby has loaded.
		marinaHelper.SetActive(false);
		yield return new WaitUntil(() => Singleton<PlayerManager>.Instance.IsLobbyLoaded);
		_UpdateHelper();
		yield return null;
	}

	////////////////////////////////////////////////////////////////////////////////
	private void Update()
	{
		long currentTs = TimeUtils.UnixTimeStampNowInSecs;
		if (currentTs == m_prevTS)
			return;

		m_prevTS = currentTs;
		_UpdateNotif();
	}
	#endregion

	////////////////////////////////////////////////////////////////////////////////
	private void _UpdateHelper()
	{
		if (Singleton<GameManager>.Instance != null && Singleton<BoatsListManager>.Instance != null && Singleton<GameManager>.Instance.SceneController.IsPreviousSceneGameplay) 
		{
			BoatsListManager boatLMgr = Singleton<BoatsListManager>.Instance;
			int level = 0;
			for (int i = 0; i < boatLMgr.Boats.Count; i++)
			{
				level += boatLMgr.Boats[i].Level;
			}
			// A summed level of zero, e.g. all boats at level 0 or no boats at all, turns the
			// helper on.
			if (level == 0)
			{
				marinaHelper.SetActive(true);
				palmaresButton.SetActive(false);
			}
		}

	}

	////////////////////////////////////////////////////////////////////////////////
	private void _UpdateNotif()
	{
		var boatListManager = Singleton<BoatsListManager>.Instance;
		if (boatListManager == null)
			return;

		// Captured before the branches below overwrite m_prevUpgradeStatus.
		var prevStatus = m_prevUpgradeStatus;
		var newStatus = boatListManager.CurrentUpgradeStatus;

		if (newStatus == BoatsListManager.UpgradeStatus.None)
		{
			m_prevUpgradeStatus = BoatsListManager.UpgradeStatus.None;
			m_displayContainer.SetActive(false);
			return;
		}
		else if ((newStatus & BoatsListManager.UpgradeStatus.Ready) == BoatsListManager.UpgradeStatus.Ready)
		{
			// Handle ready
			newStatus = m_prevUpgradeStatus = BoatsListManager.UpgradeStatus.Ready;

			// Ready is checked first, so it wins when both Ready and Running bits are set.
			m_iconUpgradeReadyContainer.SetActive(true);
			m_iconUpgradeRunningContainer.SetActive(false);
			m_displayContainer.SetActive(true);
		}
		else if ((newStatus & BoatsListManager.UpgradeStatus.Running) == BoatsListManager.UpgradeStatus.Running)
		{
			// Handle running
			newStatus = m_prevUpgradeStatus = BoatsListManager.UpgradeStatus.Running;

			m_iconUpgradeReadyContainer.SetActive(false);
			m_iconUpgradeRunningContainer.SetActive(true);
			m_displayContainer.SetActive(true);
		}
		else
		{
			// Error
			m_prevUpgradeStatus = BoatsListManager.UpgradeStatus.None;
			m_displayContainer.SetActive(false);
			return;
		}

		// Handle Animation & Sound
		if (prevStatus != newStatus)
		{
			// Fires only on a change. For example, Running to Ready bumps and dings, while Ready
			// staying Ready each second does nothing.
			m_bumpAnim.Play();

			// If the boat is ready for upgrade, play a notification sound
			if (newStatus == BoatsListManager.UpgradeStatus.Ready)
				Singleton<SoundsManager>.Instance.PlaySound(SoundAction.Ding);
		}
	}
	#endregion	// Methods
}
