/*
 * Pairs two race cells in one row, with the left cell showing index and the right showing
 * nextIndex. A negative index resets both cells and hides the row.
 */
using System;
using Services.GameSparks;
using UnityEngine;

/// <summary>
/// Component used to display race states for the Race panel.
/// </summary>
public class RacePanelRankingDisplayerRow : MonoBehaviour
{
    #region Properties

    [SerializeField] private RacePanelRankingDisplayer m_leftDisplayer;
    [SerializeField] private RacePanelRankingDisplayer m_rightDisplayer;

    #endregion

    #region Public Functions

    public void Init(
        Action playCallback,
        Color challengeColor,
        int index = -1,
        int nextIndex = -1,
        ResponseGetChallengeUserRankingDetails.Race? raceRankingDetailsLeftNullable = null,
        ResponseGetChallengeUserRankingDetails.Race? raceRankingDetailsRightNullable = null)
    {
        if (index < 0)
        {
            // Called with the default index of -1, so each cell resets and hides itself.
            m_leftDisplayer.Init(playCallback, challengeColor);
            m_rightDisplayer.Init(playCallback, challengeColor);

            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        m_leftDisplayer.Init(playCallback, challengeColor, index, raceRankingDetailsLeftNullable);
        // A negative nextIndex hides only the right cell and leaves the left one visible.
        m_rightDisplayer.Init(playCallback, challengeColor, nextIndex, raceRankingDetailsRightNullable);
    }

    #endregion
}
