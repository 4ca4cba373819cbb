/*
 * Drives a lobby test panel: it shows the player's name, reads room settings from input fields and
 * asks NetworkManager to create or join a room. An empty field falls back to its placeholder text.
 * The number of mirrored clients is capped at one fewer than the player count, both when a room is
 * created and when UpdateMirroredClientsNumOfNetworkManager is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyManager : MonoBehaviour
{
  [SerializeField]
  private TextMeshProUGUI PlayerNameText;

  [SerializeField]
  private TMP_InputField PlayerNameInputField;

  [SerializeField]
  private TMP_InputField MaxPLayersInputField;

  [SerializeField]
  private TMP_InputField FakeClientsInputField;

  /// <summary>
  /// Challenge id used for created rooms until SetChallengeId replaces it.
  /// </summary>
  private const int ChallengeIdStart = 5;
  private int challengeId = ChallengeIdStart;

  public void SetChallengeId(int id)
  {
    challengeId = id;
    Debug.Log("SetChallengeId "+challengeId,this);
  }

  public void SetChallengeId(string id)
  {
    int parsed_id = 0;
    // Text that is not an integer leaves the current id unchanged.
    if(int.TryParse(id, out parsed_id)){
      SetChallengeId(parsed_id);
    }
  }



  private void OnEnable()
  {
    SetPlayerName(Singleton<NetworkManager>.Instance.PlayerName);
    // Subscribed here and removed in OnDisable, so the label follows nickname changes only while
    // this component is enabled.
    Singleton<PlayerManager>.Instance.OnNicknameChanged += SetPlayerName;
  }

  private void OnDisable()
  {
    Singleton<PlayerManager>.Instance.OnNicknameChanged -= SetPlayerName;
  }

  /// <summary>
  /// Uses the typed text, or the placeholder's text when the field is empty; int.Parse throws if
  /// the chosen text is not an integer.
  /// </summary>
  private int GetMaxPlayersAmount()
  {
    string sMaxPlayers = MaxPLayersInputField.placeholder.GetComponent<TextMeshProUGUI>().text;
    if (MaxPLayersInputField.text.Length > 0)
      sMaxPlayers = MaxPLayersInputField.text;

    return int.Parse(sMaxPlayers);
  }

  private int GetFakeClientsAmount()
  {
    string sFakeClient = FakeClientsInputField.placeholder.GetComponent<TextMeshProUGUI>().text;
    if (FakeClientsInputField.text.Length > 0)
      sFakeClient = FakeClientsInputField.text;

    return int.Parse(sFakeClient);
  }

  public void CreateRoomButtonClick()
  {
    string name = PlayerNameInputField.placeholder.GetComponent<TextMeshProUGUI>().text;

    if (PlayerNameInputField.text.Length > 0)
      name = PlayerNameInputField.text;

    int playersAmount = GetMaxPlayersAmount();
    int fakeClientAmount = GetFakeClientsAmount();

    // Leaves at least one slot besides the mirrored clients: with 4 players and 10 fake clients, 3
    // are used.
    if (fakeClientAmount > playersAmount-1)
      fakeClientAmount = playersAmount-1;

    Singleton<NetworkManager>.Instance.MirroredClients = fakeClientAmount;

    var challenge = new Services.GameSparks.Challenge();
    challenge._id = challengeId;
    challenge.matchmaking.max_players = playersAmount;
    Singleton<NetworkManager>.Instance.CreateRoom(name, challenge);
  }

  public void JoinRandomRoomButtonClick()
  {
    Singleton<NetworkManager>.Instance.JoinRandomRoom();
  }

  private void SetPlayerName(string text)
  {
    PlayerNameText.text = "Player Name: " + text;
  }

  public void UpdateMirroredClientsNumOfNetworkManager()
  {
    int playersAmount = GetMaxPlayersAmount();
    int fakeClientAmount = GetFakeClientsAmount();

    Singleton<NetworkManager>.Instance.MirroredClients = Mathf.Min(fakeClientAmount, playersAmount-1);

  }
}
