using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the players of the current room, rebuilding the list whenever the player count changes.
/// </summary>
public class NetworkConsoleRoomView : MonoBehaviour
{
    public GameObject PlayerPrefab;

    public Transform PlayerListContainer;

    public Text RoomName;

    private int previousPlayerListAmount;

    void Start()
    {
        // Starting at zero makes the first Update in a room build the list.
        this.previousPlayerListAmount = 0;
        // The prefab is a hidden child template; inactive children are treated as the template and
        // kept when the list is cleared.
        this.PlayerPrefab.SetActive(false);
    }

    void Update()
    {
        if (PhotonNetwork.room != null) // Don't update current room name if not in a room
        {
            
            if (PhotonNetwork.room.name != RoomName.text) // Don't update if unchanged
            {
                RoomName.text = PhotonNetwork.room.name;
            }
            // Only the count is compared, so a player leaving while another joins in the same
            // frame does not refresh the list.
            if (PhotonNetwork.playerList.Length != previousPlayerListAmount) // Check for changes in player count
            {
                previousPlayerListAmount = PhotonNetwork.playerList.Length;
                //Update player lisrt becouse player number has changed
                UpdatePlayerList(PhotonNetwork.playerList);
            }
        }
    }

    private void UpdatePlayerList(PhotonPlayer[] list)
    {
        // Destroy is deferred to the end of the frame, so the child count and indices stay stable
        // through this loop.
        for (int i = 0; i < PlayerListContainer.childCount; i++) // Clear player list
        {
            if (PlayerListContainer.GetChild(i).gameObject.activeInHierarchy) // Don't delete template
            {
                Destroy(PlayerListContainer.GetChild(i).gameObject);
            }
        }
        for (int i = 0; i < list.Length; i++) // Fill player list
        {
            GameObject newPlayer;
            newPlayer = Instantiate(PlayerPrefab);
            newPlayer.transform.SetParent(PlayerListContainer, false);
            newPlayer.SetActive(true);

            // player name text
            NetworkConsoleRoomViewPlayer player = newPlayer.GetComponent<NetworkConsoleRoomViewPlayer>();
            // The name is stored for looking the player's boat up by name from this entry's
            // buttons.
            player.PlayerName = list[i].name;
            player.Name.text = list[i].name;
            if (list[i].isLocal) // Mark the local player
            {
                player.Name.text += " (you)";
            }
            // Id text
            player.Id.text = list[i].ID.ToString();
        }
    }

    public void BackToLobby()
    {
        Singleton<NetworkManager>.Instance.ReturnToLobby();
        // Closes the console panel after leaving the room.
        this.gameObject.SetActive(false);
    }

    public void StopFollowing()
    {
        if (Camera.main != null && Camera.main.GetComponent<CameraController>() != null)
        {
            Camera.main.GetComponent<CameraController>().ObjectToFollow = null;
        }
    }
}
