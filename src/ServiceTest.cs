/*
 * Logs in as a test user and walks through a chain of service calls, logging each result. Start
 * sends the serialized email and password to the login portal. On success, _onSignIn stores the
 * returned user id and key, then starts a second login against the current game URL, a friends
 * request and a user information request. The key from the second login authorizes a challenge
 * list request. The sign-up handler feeds back into the same sign-in chain.
 */
using UnityEngine;

public class JSBrowserInteractionTest : MonoBehaviour
{
    void Start()
    {
    }
}

public class ServiceTest : MonoBehaviour
{
    [SerializeField]
    private string email;
    [SerializeField]
    private string password;

    private int userId;
    private string userKey;
    [SerializeField]
    private string language = "FR";

    void Start()
    {
        if (email != null && password != null)
        {
            Service.CallAuthLoginPortal(_onSignIn, email, password, "FR", Constants.IMG_STR(1));
        }
    }

    void _onSignIn(ServiceResponseLoginPass response)
    {
        if (!Service.CheckResponse(response))
        {
            Debug.Log("error: " + response.ToString());
            return;
        }

        Debug.Log("_onLoginSuccess: " + response.ToString());

        // userId and userKey must be stored before the friends and information calls below, which
        // pass them; _onNewslistRetrieved reads them as well.
        userId = response.UserId;
        userKey = response.Key;
        // The serialized language field is used only here; the other calls pass a literal.
        Service.CallAuthLoginPass(_onInshoreServerLogin, ServiceManager.GetCurrentGamelUrl(), email, password, language, Constants.IMG_STR(1));
        Service.CallGetUserFriends(_onFriendsRetrieved, userId, string.Empty, "FR", userKey);
        Service.CallGetUserInformations(_onUserInfosRetrieved, userId, string.Empty, "FR", userKey);

    }

    void _onInshoreServerLogin(ServiceResponseLoginPass loginPassData)
    {
        // This key from the second login, not userKey, authorizes the challenge list request.
        string raceKey = loginPassData.Key;
        Debug.Log("raceKey: " + raceKey);
        Service.CallGetChallengeList(_onRoomListRetrieved, ServiceManager.GetCurrentGamelUrl() + "/core/Service/ServiceCaller.php", 1154, "FR", raceKey, "1");
    }

    void _onRoomListRetrieved(ServiceResponseGetListChallenges challengeList)
    {
        Debug.Log("RoomList: " + challengeList.ToString());
    }

    void _onFriendsRetrieved(ServiceResponseGetUserFriends response)
    {
        Debug.Log("Friends" + response);
    }

    void _onUserInfosRetrieved(ServiceResponseGetUserInformations response)
    {
        Debug.Log("Infos" + response);
    }

    void _onSignUp(ServiceResponseLoginPass response)
    {
        if (!Service.CheckResponse(response))
        {
            Debug.Log("Sign up failed");
            return;
        }
        // A successful sign-up signs in again with the same credentials, restarting the _onSignIn
        // chain.
        Service.CallAuthLoginPortal(_onSignIn, email, password, "FR", Constants.IMG_STR(1));
    }

    void _onSendPassword(ServiceResponseBase response)
    {
        // Logs an empty line on success and the error text otherwise.
        Debug.Log(Service.CheckResponse(response) ? "" : response.Error);
    }

    void _onSearchDone(ServiceResponseSearchUsers response)
    {
        foreach (DataGetFriend user in response.Users)
        {
            Debug.Log("User found: " + user);
        }
    }

    void _onNewslistRetrieved(ServiceResponseNewsList response)
    {
        foreach (DataGetNews news in response.NewsList)
        {
            // Sends one details request per news entry, each answered through
            // _onNewsDetailsRetrieved.
            Service.CallNewsDetails(_onNewsDetailsRetrieved, userId, news.Id, "FR", userKey);
        }
    }

    void _onNewsDetailsRetrieved(ServiceResponseNewsDetails response)
    {
        Debug.Log("News retrieved: " + response);

    }

    void _onRankingRetrieved(ServiceJSONRankingList response)
    {
        Debug.Log("Ranking retrieved: " + response);
    }

    void _onVSRRetrieved(ServiceJSONResponseVSR response)
    {
        Debug.Log("VSR retrieved: " + response);
    }
}
