/*
 * Shows why a race could not be joined by turning on one of three info panels chosen from the race
 * state, and remembers the challenge id it was given. When the popup is hidden with an id above
 * zero, a coroutine waits until the lobby is fully loaded. It then opens the race info screen for
 * an arena challenge, or the race play screen for any other challenge. Show stops that coroutine
 * first, so reopening the popup cancels a navigation that is still waiting.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using AlvaRen.Common.Protocol;

public class CouldNotJoinRacePopupDialog : SimplePopupDialog<CouldNotJoinRacePopupDialog>
{
    [SerializeField]
    GameObject m_infoDefault;
    [SerializeField]
    GameObject m_infoAlreadyStarted;
    [SerializeField]
    GameObject m_infoAlreadyFinished;

    public int LastChallengeId { get; private set; }

    protected override void OnAwake()
    {
        // Zero means there is no challenge to go to, because Hide only starts the navigation
        // coroutine for ids above zero.
        LastChallengeId = 0;
        base.OnAwake();
    }

    public void Show(RaceStateIDs? raceStateNullable, int lastChallengeId)
    {
        // Cancels a navigation left waiting by an earlier Hide, since the id it would use is about
        // to be replaced.
        StopCoroutine("_TryGoToRaceHelpScreen");

        LastChallengeId = lastChallengeId;

        bool showDefaultInfo = true;
        bool showAlreadyStarted = false;
        bool showAlreadyFinished = false;

        // Relies on RaceStateIDs ordering: at Finished or later the race is finished, after
        // Pending it has started, and with no state or an earlier one the default text shows.
        if (raceStateNullable.HasValue)
        {
            if (raceStateNullable.Value >= RaceStateIDs.Finished)
            {
                showAlreadyStarted = false;
                showAlreadyFinished = true;
                showDefaultInfo = false;
            }
            else if (raceStateNullable.Value > RaceStateIDs.Pending)
            {
                showAlreadyStarted = true;
                showAlreadyFinished = false;
                showDefaultInfo = false;
            }
        }

        m_infoDefault.SetActive(showDefaultInfo);
        m_infoAlreadyStarted.SetActive(showAlreadyStarted);
        m_infoAlreadyFinished.SetActive(showAlreadyFinished);

        base.Show();
    }

    public override void Hide()
    {
        if (LastChallengeId > 0)
        {
            this.StopAndStartCoroutine("_TryGoToRaceHelpScreen");
        }

        base.Hide();
    }

    IEnumerator _TryGoToRaceHelpScreen()
    {
        if (Singleton<GameManager>.Instance == null)
        {
            yield break;
        }
        if (Singleton<GameManager>.Instance.SceneController == null)
        {
            yield break;
        }

        if (LastChallengeId <= 0)
        {
            yield break;
        }

        // Polls once per frame until several things hold: the lobby scene is current with no scene
        // change pending, the lobby data and lobby screen exist, and at least one challenge is
        // loaded, so GetChallenge has data to search.
        yield return new WaitUntil(() =>
        {
            bool isInLobby =
                Singleton<GameManager>.Instance.SceneController.IsInLobbyScene &&
                Singleton<GameManager>.Instance.SceneController.NextScene == string.Empty &&
                Singleton<PlayerManager>.Instance.IsLobbyLoaded &&
                Singleton<LobbyMenuScreen>.Instance != null &&
                Singleton<PlayerManager>.Instance.Challenges.Count > 0;

            return isInLobby;
        });

        Services.GameSparks.Challenge challenge = Singleton<PlayerManager>.Instance.GetChallenge(LastChallengeId);

        if (!challenge.IsValid)
        {
            yield break;
        }

        if (challenge.isArena)
        {
            Singleton<LobbyMenuScreen>.Instance.OnRaceInfoPressed(LastChallengeId, true);
        }
        else
        {
            Singleton<LobbyMenuScreen>.Instance.OnRacePlayPressed(LastChallengeId);
        }

    }
}
