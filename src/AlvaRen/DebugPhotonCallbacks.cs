/*
 * Simulates a race lifecycle against a service callback endpoint. On start it sends a Start event
 * with the challenge id and user list, and a valid reply supplies the race id. A coroutine then
 * shuffles the users and sends an End event for each, with a rising rank and short random pauses,
 * recording each result. After a final pause, it posts all results as JSON in a Close event. The
 * request classes give the JSON shape of that final post, and the response classes read the result
 * code.
 */
namespace AlvaRen
{
    using System;
    using System.Collections;
    using System.Linq;
    using UnityEngine;

    public class ServiceResponsePhoton : ServiceJSONResponseBase
    {
        /// <summary>
        /// Defaults to a non-ok code, so a response without an rc field is not valid. Only the
        /// exact lowercase ok counts.
        /// </summary>
        public string rc = "KO";

        public bool IsValid 
        { 
            get { return this.rc == "ok"; } 
        }
    }

    public class ServiceResponseRaceStart : ServiceResponsePhoton
    {
        public string raceId;
    }

    public class ServiceResponseRaceEnd : ServiceResponsePhoton
    {
    }

    [Serializable]
    public class ServiceRequestUserClose
    {
        /// <summary>
        /// Distance and start wait time are random test values. The int Random.Range excludes
        /// 58000, so the wait lies in 0–57999.
        /// </summary>
        public ServiceRequestUserClose(string uid, int r, string s)
        {
            this.userId = uid;
            this.finalRank = r;
            this.finalState = s;
            this.distance = UnityEngine.Random.Range(0.5f, 12.5f);
            this.penalties = string.Empty;
            this.startWaitTime = UnityEngine.Random.Range(0, 58000);
        }

        public string userId;
        public int finalRank;
        public string finalState;
        public float distance;
        public string penalties;
        public int startWaitTime;
        public string source = "WEB";
    }

    [Serializable]
    public class ServiceRequestUsersClose
    {
        public ServiceRequestUsersClose(int nbUsers)
        {
            // The array length is fixed to the user count, and the coroutine fills the slots by
            // rank.
            this.users = new ServiceRequestUserClose[nbUsers];
        }

        public ServiceRequestUserClose[] users;
    }

    public class DebugPhotonCallbacks : MonoBehaviour
    {
        /// <summary>
        /// A comma-separated list, sent as-is with Start and split into single ids for the End
        /// events.
        /// </summary>
        [Multiline]
        public string users_id = "58adb58e0a162ad63e89be09,58aea63b0a162ad63e89d5b2,58add00a0a162ad63e89c175,58aea8c60a162ad63e89d631,58aeab190a162ad63e89d69b,58aeeb470a162ad63e89e578,58affd4a0a162ad63e8a5014,58affdff0a162ad63e8a504f,58b0008f0a162ad63e8a50d2,58b03b6f0a162ad63e8a5ea1,58b041c80a162ad63e8a6040,58b042e80a162ad63e8a6079";
        public string PhotonCallbackUrl = "https://preview.gamesparks.net/callback/YOUR_API_KEY/photon_callback/YOUR_CALLBACK_SECRET/";
        public int challenge_id = 266;
        public int last_finisher = 7;

        private string[] shuffledUserIds;
        private string raceId;
        private ServiceRequestUsersClose usersClose;

        private void RaceStartCall()
        {
            ServiceArgument argument_callback = new ServiceArgument("event", "Start");
            ServiceArgument argument_id_challenge = new ServiceArgument("id_challenge", this.challenge_id);
            ServiceArgument argument_room = new ServiceArgument("server_room_name", "55789-4sfdg89s4qq-9999");
            ServiceArgument argument_users = new ServiceArgument("id_users", this.users_id);

            Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseRaceStart>("Race", this.OnRaceStarted, this.PhotonCallbackUrl, argument_callback, argument_id_challenge, argument_room, argument_users);
        }

        private void RaceEndCall(string uid, int rank, out string finalState)
        {
            // Ranks up to last_finisher are marked F and later ones Q. With last_finisher 7, rank
            // 7 gets F and rank 8 gets Q.
            finalState = rank <= this.last_finisher ? "F" : "Q";

            ServiceArgument argument_callback = new ServiceArgument("event", "End");
            ServiceArgument argument_race = new ServiceArgument("raceId", this.raceId);
            ServiceArgument argument_userid = new ServiceArgument("userId", uid);
            ServiceArgument argument_rank = new ServiceArgument("finalRank", rank);
            ServiceArgument argument_state = new ServiceArgument("finalState", finalState);

            Singleton<ServiceManager>.Instance.CallOverrideUrl<ServiceResponseRaceEnd>("Race", this.OnRaceEnded, this.PhotonCallbackUrl, argument_callback, argument_race, argument_userid, argument_rank, argument_state);
        }

        private void RaceCloseCall()
        {
            // The collected results are logged at error level and posted as the request body. The
            // Close reply goes to the same handler as the End replies.
            var json = JsonUtility.ToJson(this.usersClose);
            Debug.LogError("RaceCloseCall: " + json);

            ServiceArgument argument_callback = new ServiceArgument("event", "Close");
            ServiceArgument argument_race = new ServiceArgument("raceId", this.raceId);
            
            Singleton<ServiceManager>.Instance.CallOverrideUrlPost<ServiceResponseRaceEnd>("Race", this.OnRaceEnded, this.PhotonCallbackUrl, json, null, argument_callback, argument_race);
        }

        private void Start()
        {
            this.RaceStartCall();
        }

        private void OnRaceStarted(ServiceResponseRaceStart response)
        {
            if (response.IsValid)
            {
                Debug.LogWarning("Race STARTED : " + response.raceId);
                this.raceId = response.raceId;
                // End calls only begin after a valid Start reply, because they need raceId.
                StartCoroutine(this.RaceEnds());
            }
        }

        private IEnumerator RaceEnds()
        {
            yield return new WaitForSeconds(1.0f);
            Debug.LogWarning("Start race end");

            string[] userIds = this.users_id.Split(new char[] { ',' });

            System.Random rand = new System.Random();
            // Orders the users by a random key each to shuffle the finishing order.
            this.shuffledUserIds = userIds.OrderBy(x => rand.Next()).ToArray();

            this.usersClose = new ServiceRequestUsersClose(this.shuffledUserIds.Length);

            if (this.shuffledUserIds != null && this.shuffledUserIds.Length > 0)
            {
                int rank = 1;
                string finalState = "Q";

                foreach (string uid in this.shuffledUserIds)
                {
                    Debug.LogWarning("Race end for: " + rank + ".   " + uid);
                    this.RaceEndCall(uid, rank, out finalState);
                    // Rank starts at 1, so the result for rank r goes into slot r - 1, carrying
                    // the finalState that RaceEndCall chose.
                    this.usersClose.users[rank - 1] = new ServiceRequestUserClose(uid, rank, finalState);
                    // Each End is sent without waiting for its reply; only a pause of 0.1–1.2
                    // seconds separates the calls.
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 1.2f));
                    rank++;
                }
            }

            yield return new WaitForSeconds(2.0f);
            this.RaceCloseCall();
        }

        private void OnRaceEnded(ServiceResponseRaceEnd response)
        {
            if (response.IsValid)
            {
                Debug.LogWarning("Race ended");
            }
        }
    }
}
