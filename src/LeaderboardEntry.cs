/*
 * Draws one leaderboard row from a LeaderboardData and keeps its own copy of what it last drew.
 * SetUser first decides whether a redraw is needed by comparing against that copy and checking the
 * texts already on screen. It then fills place, name, certification mark and color swatch, plus
 * either a live distance with an optional penalty or a final time, DSQ or DNF. Unfinished boats
 * whose id is still a known user show distance; finished boats and rows whose id no longer matches
 * a user show a result.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AlvaRen.Common;
using AlvaRen.Common.Protocol;
using Services;

public class LeaderboardEntry : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI place;
    [SerializeField] TextMeshProUGUI userName;
    [SerializeField] GameObject imageCertified;
    [SerializeField] TextMeshProUGUI distance;
    [SerializeField] Image color;

    [SerializeField] RectTransform penaltyRoot;
    [SerializeField] TextMeshProUGUI penaltyText;

    [SerializeField] Image m_checkerboardImage;

    [SerializeField] GameObject activeOnFocus;
    [SerializeField] FadeImage activeOnClose;

    /// <summary>
    /// The last drawn state, compared against each new argument in SetUser.
    /// </summary>
    [SerializeField] LeaderboardData data = new LeaderboardData();
    /// <summary>
    /// Longest nickname shown in full; longer names are cut and end in an ellipsis.
    /// </summary>
    [SerializeField] int m_maxNumCharsNickname = 14;

    void Start()
    {
        // Rows start hidden and are shown by SetUser.
        gameObject.SetActive(false);
    }

    float ScaledDistance(float rawDistance)
    {
        return rawDistance * Singleton<GameplayManager>.Instance.ScaleRatio;
    }

    public void SetUser(LeaderboardData data)
    {
        if (Singleton<UsersManager>.Instance == null || data == null)
        {
            return;
        }

        if (activeOnFocus)
        {
            activeOnFocus.SetActive(data.IsFocused);
        }

        // The proximity fade starts on every call while the row is close and not focused, even
        // when nothing else changed.
        if (activeOnClose && !data.IsFocused && data.IsClose)
        {
            activeOnClose.StartFade();
        }

        var changed = this.data.Different(data);

        var isUser = Singleton<UsersManager>.Instance.GetUserById(data.Id, false) != null;

        var state = data.UserState;
        var isFinished = state == UserStateIDs.Finished;

        // With no data change, a finished row or one without a live user still redraws if the
        // screen disagrees: a visible penalty box, a hidden checkerboard, a time text that
        // differs, or an unfinished result that is neither DSQ nor DNF.
        if (!changed && (isFinished || !isUser))
        {
            var hasPenalty = penaltyRoot != null && penaltyRoot.gameObject.activeSelf;
            var validDistance = true;

            if (isFinished)
            {
                if (m_checkerboardImage.gameObject.activeSelf)
                {
                    if (distance != null && distance.text != data.TimeText)
                    {
                        validDistance = false;
                    }
                }
                else
                {
                    validDistance = false;
                }
            }
            else if (distance != null)
            {
                if (distance.text != "DSQ" && distance.text != "DNF")
                {
                    validDistance = false;
                }
            }

            if (hasPenalty || !validDistance)
            {
                changed = true;
            }
        }
        else if (distance != null)
        {
            // A changed row, or any unfinished row of a live user, is redrawn whenever a distance
            // field exists.
            changed = true;
        }

        if (changed)
        {
            this.data.CopyFrom(data);

            gameObject.SetActive(true);

            if (this.data.Show)
            {
                if (place)
                {
                    // Ranks of zero or below show a dash; the rank text color is contrasted
                    // against the boat color.
                    place.text = this.data.Rank > 0 ? this.data.Rank.ToString() : "-";
                    place.color = ColorUtils.ContrastColor(this.data.Color, true, 0.6f);
                }

                if (userName)
                {
                    userName.text = this.data.Nickname;
                    userName.fontStyle = this.data.IsLocal ? FontStyles.Bold : FontStyles.Normal;

                    if (userName.text != null && userName.text.Length > m_maxNumCharsNickname)
                    {
                        // Example with the default of 14: a 20-character name keeps its first 11
                        // characters plus "...", giving 14.
                        userName.text = userName.text.Substring(0, Mathf.Max(0, m_maxNumCharsNickname - 3)) + "...";
                    }
                }

                if (imageCertified)
                {
                    if (!this.data.IsCertified)
                    {
                        // A name found in the room's certified list marks the stored copy as
                        // certified, so the mark stays on later calls.
                        if (PlayersInRoom.IsNameInListNameCertified(this.data.Nickname))
                        {
                            this.data.IsCertified = true;
                        }
                    }

                    imageCertified.SetActive(this.data.IsCertified);
                }

                m_checkerboardImage.gameObject.SetActive(isFinished);

                if (!isFinished && isUser)
                {
                    if (distance)
                    {
                        var distText = string.Empty;

                        if (data.UserState == UserStateIDs.Racing)
                        {
                            // Floored, so 12.7 shows as +12m and -3.2 as -4m; a floored value of 0
                            // shows nothing.
                            var distRounded = Mathf.FloorToInt(this.data.DistanceDelta);

                            if (distRounded != 0)
                            {
                                distText = $"{(distRounded > 0 ? "+" : string.Empty)}{distRounded}m";
                            }
                        }

                        distance.text = distText;
                    }

                    if (penaltyRoot)
                    {
                        // An empty Penalty string still shows the penalty box; only null hides it.
                        if (this.data.Penalty != null && this.data.Penalty != null)
                        {
                            if (penaltyText)
                            {
                                penaltyText.text = this.data.Penalty;
                            }

                            penaltyRoot.gameObject.SetActive(true);
                        }
                        else
                        {
                            penaltyRoot.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    if (penaltyRoot)
                    {
                        penaltyRoot.gameObject.SetActive(false);
                    }

                    if (distance)
                    {
                        var text = string.Empty;

                        if (!isFinished)
                        {
                            // A false start, a disqualification or a non-empty penalty means disqualified; any
                            // other unfinished or unknown boat is shown as not finished.
                            if (state == UserStateIDs.FalseStarted || state == UserStateIDs.Disqualified || (data.Penalty != null && data.Penalty.Length > 0))
                            {
                                text = "DSQ";
                            }
                            else
                            {
                                text = "DNF";
                            }
                        }
                        else if (data.TimeText != null)
                        {
                            // A finished row shows the time from the argument, or stays empty when
                            // that time is null.
                            text = data.TimeText;
                        }

                        distance.text = text;
                    }
                }

                if (color)
                {
                    color.color = this.data.Color;
                }
            }
        }
    }

    public void FocusOn()
    {
        if (Singleton<UsersManager>.Instance != null)
        {
            // Focuses by the nickname this row last drew, not by id.
            Singleton<UsersManager>.Instance.FocusOnUser(data.Nickname);
        }
    }
}
