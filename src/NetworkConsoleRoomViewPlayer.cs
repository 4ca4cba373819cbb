/*
 * Backs one row of the room player list. It holds the player's name and lets the main camera
 * either jump above that player's boat or follow it, with the boat found by name through the users
 * manager.
 */
using TMPro;
using UnityEngine;

public class NetworkConsoleRoomViewPlayer : MonoBehaviour
{
    /// <summary>
    /// Offset added to the boat position when jumping, which puts the camera 38 units above it.
    /// </summary>
    private Vector3 differenceVector = new Vector3(0, 38, 0);

    public string PlayerName;

    public TextMeshProUGUI Name;

    public TextMeshProUGUI Id;

    public void ShowPlayer()
    {
        if (Camera.main != null)
        {
            Camera.main.GetComponent<CameraController>().ObjectToFollow = null;
            Camera.main.transform.position = Singleton<UsersManager>.Instance.GetUserByName(PlayerName).BoatData.BoatObject.transform.position + differenceVector;
        }
    }

    public void FollowPlayer()
    {
        if (Camera.main != null)
        {
            if (Camera.main.GetComponent<CameraController>() != null)
            {
                Camera.main.GetComponent<CameraController>().ObjectToFollow = Singleton<UsersManager>.Instance.GetUserByName(PlayerName).BoatData.BoatObject.gameObject;
            }
        }
    }
}
