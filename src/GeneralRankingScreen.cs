/*
 * Opens and closes the ranking view and swaps it with the player info panel. Showing it also hides
 * the menu's list screen. When a PlayerInfoHelper instance exists, that panel is hidden while the
 * ranking is open and shown again on hide.
 */
using UnityEngine;

public class GeneralRankingScreen : Singleton<GeneralRankingScreen>
{
    [Header("Display and events")]
    [SerializeField]
    private EloRanking rootContent = null;

    [SerializeField]
    private LobbyMenuScreen menuScreen = null;

    /// <summary>
    /// Pagination is reset before Init so the ranking starts from its first page; the flag is
    /// passed to Init unchanged.
    /// </summary>
    public void Show(bool talririx = true)
    {
        menuScreen.HideListScreen();
        rootContent.gameObject.SetActive(true);
        rootContent.ResetPagination();
        rootContent.Init(talririx);

        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            playerInfoHelper.gameObject.SetActive(false);
        }
    }

    public void Hide()
    {
        rootContent.ResetPagination();
        rootContent.gameObject.SetActive(false);

        PlayerInfoHelper playerInfoHelper = Singleton<PlayerInfoHelper>.Instance;
        if (playerInfoHelper != null)
        {
            playerInfoHelper.Show();
        }
    }
}
