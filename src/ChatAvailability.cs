/*
 * Decides on each enable whether the chat button is offered, then arms it once. OnEnable hides and
 * disables the button and shows it again only inside a Photon room with a NetworkManager present,
 * not in Observation mode and not solo; Update then fills and enables it once the race state
 * reaches Racing.
 */
using UnityEngine;

public class ChatAvailability : Singleton<ChatAvailability>
{
	public bool IsChatActive { get; private set; }

	[SerializeField]
	private ButtonChat m_buttonChat;
	[SerializeField]
	private Transform m_finalDestination;

	private bool m_isChecked;

	private void OnEnable()
	{
		IsChatActive = false;

		m_buttonChat.IsEnabled = false;
		m_buttonChat.gameObject.SetActive(false);

		if (!PhotonNetwork.inRoom)
		{
			Debug.LogWarning("Chat is deactivated as we're not in a room");
			return;
		}

		NetworkManager networkManager = NetworkManager.Instance;
		if (networkManager == null)
		{
			Debug.LogWarning("Chat is deactivated as network manager could not be found");
			return;
		}

		if (networkManager.GameMode == NetworkManager.Mode.Observation)
		{
			Debug.Log("Chat is deactivated as we're in spectator mode");
			return;
		}

		// A room capped at one player counts as solo.
		if (PhotonNetwork.room.maxPlayers == 1)
		{
			Debug.Log("Chat is deactivated as we're in solo mode");
			return;
		}

		m_buttonChat.gameObject.SetActive(true);
		IsChatActive = true;
	}

	/// <summary>
	/// Waits until the race reaches Racing, fills and enables the button once, then turns this
	/// component off.
	/// </summary>
	private void Update()
	{
		if (m_isChecked)
		{
			enabled = false;
			return;
		}

		if (!IsChatActive)
		{
			return;
		}

		GameplayManager gameplayManager = GameplayManager.Instance;
		if (gameplayManager == null)
		{
			return;
		}

		if (gameplayManager.RaceState < AlvaRen.Common.Protocol.RaceStateIDs.Racing)
		{
			return;
		}

		m_buttonChat.Fill();
		m_buttonChat.IsEnabled = true;

		m_isChecked = true;
		enabled = false;
	}

	public void MoveToFinalDestination()
	{
		if (m_finalDestination != null)
		{
			// Reparents with worldPositionStays false, so local position and scale are kept under
			// the new parent; nothing happens without a destination.
			transform.SetParent(m_finalDestination, false);
		}
	}
}
