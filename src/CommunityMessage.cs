/*
 * Holds one community message or announcement read from a server dictionary, decides whether it
 * can be shown now, and tracks for each user which messages have been read. FromJsonDict fills the
 * fields from the payload, converting millisecond timestamps to seconds and turning the url into a
 * CommunityMessageTarget. IsValid then filters by mode and time window. ShouldBeRead compares
 * SendTS with the read time that OnRead stores in PlayerPrefs for the signed-in GameSparks user.
 * Both use the same per-user key, so a message counts as unread only when it was sent after that
 * user's last OnRead.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameSparks.Core;
using UnityEngine;


[Serializable]
public class CommunityMessage
{
    public long SendTS;
    public long StartTS;
    public long EndTS;
    public string Title;
    public string Message;
    public string ImageUrl;
    public string TargetUrl;
    public int TargetChallenge;
    public CommunityMessageMode mode;
    public CommunityMessageTarget target;
    /// <summary>
    /// Formatted with the GameSparks user id, so each account on the device keeps its own read
    /// time.
    /// </summary>
    private const string _PlayerPrefKeyFormat_ReadTS = "obraren.{0}.communityMessageReadTS";

    public CommunityMessage() { }

    public static void OnRead() // mark as read
    {
        string userid;
        // Without an authenticated user with a non-empty id, nothing is stored and the read state
        // stays as it was.
        if (!GS.Available || !GS.Authenticated || GS.GSPlatform == null || string.IsNullOrEmpty(userid = GS.GSPlatform.UserId)) return;
        // Stores the current time in whole seconds, cast to int, which is the value ShouldBeRead
        // later compares against.
        PlayerPrefs.SetInt( string.Format( _PlayerPrefKeyFormat_ReadTS, userid ), (int)TimeUtils.UnixTimeStampNowInSecs );
        PlayerPrefs.Save();
    }

    public bool IsValid
    {
        get
        {
            // mode is compared by equality, so only a mode equal to MESSAGE gets the time checks.
            // Any other value, including a combined flag value, only needs text or an image.
            if (mode == CommunityMessageMode.MESSAGE)
            {
                long now = TimeUtils.UnixTimeStampNowInSecs;
                // EndTS of 0 means there is no end; otherwise the message stays valid up to and
                // including the second equal to EndTS. Example: StartTS 100 and EndTS 200 give
                // true at now 150 and false at now 201.
                return SendTS > 0 && StartTS > 0 && StartTS <= now && !string.IsNullOrEmpty(Message) && (EndTS == 0 || !(EndTS < now));
            }
            else return !string.IsNullOrEmpty(Message) || !string.IsNullOrEmpty(ImageUrl);
        }
    }

    public bool ShouldBeRead
    {
        get
        {
            if (!IsValid)
                return false;

            string userid;
            if ( !GS.Available || !GS.Authenticated || GS.GSPlatform == null || string.IsNullOrEmpty( userid = GS.GSPlatform.UserId ) )
                return false;

            // A missing key reads as 0, so any valid message with a positive SendTS counts as
            // unread until OnRead runs. Example: a stored 900 and a SendTS of 1000 give true.
            return SendTS > PlayerPrefs.GetInt( string.Format( _PlayerPrefKeyFormat_ReadTS, userid ), 0 );
        }
    }

    /// <summary>
    /// Resets only the timestamps and Message; Title, the urls, mode and target keep their values.
    /// </summary>
    public CommunityMessage FromDefault()
    {
        StartTS = 0;
        EndTS = 0;
        SendTS = 0;
        Message = null;
        return this;
    }

    public CommunityMessage FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null) return FromDefault();

        // Start and end are cleared first, so a payload without a date object yields no time
        // window.
        StartTS = 0;
        EndTS = 0;

        object obj;
        if (dictRoot.TryGetValue("date", out obj))
        {
            Dictionary<string, object> dictTimes;
            if ((dictTimes = obj as Dictionary<string, object>) != null)
            {
                // Payload times are in milliseconds, and dividing by 1000 makes them comparable
                // with the seconds from TimeUtils. A value that fails to parse leaves 0.
                if (dictTimes.TryGetValue("start", out obj) && obj != null && long.TryParse(obj.ToString(), out StartTS)) StartTS /= 1000;
                else StartTS = 0;

                if (dictTimes.TryGetValue("end", out obj) && obj != null && long.TryParse(obj.ToString(), out EndTS)) EndTS /= 1000;
                else EndTS = 0;
            }
        }

        if (dictRoot.TryGetValue("ts", out obj) && obj != null && long.TryParse(obj.ToString(), out SendTS)) SendTS /= 1000;
        else SendTS = 0;

        Message = null;
        if (dictRoot.TryGetValue("text", out obj) && obj != null) Message = obj.ToString();

        Title = null;
        if (dictRoot.TryGetValue("title", out obj) && obj != null) Title = obj.ToString();

        ImageUrl = null;
        if (dictRoot.TryGetValue("image", out obj) && obj != null) ImageUrl = obj.ToString();

        TargetUrl = null;
        if (dictRoot.TryGetValue("url", out obj) && obj != null) TargetUrl = obj.ToString();

        // target is only assigned when the url matches the pattern. With an empty or unmatched url
        // it keeps whatever it held before.
        if (!string.IsNullOrEmpty(TargetUrl))
        {
            Regex r = new Regex(@"(http[s]?|local):\/\/([\w\.]*)(\/(\d*)(\-(\d*)?)?)?");
            Match m = r.Match(TargetUrl);
            if (m.Success)
            {
                if (m.Groups[1].Value == "local")
                {
                    if (m.Groups.Count > 2)
                        switch (m.Groups[2].Value)
                        {
                            case "openchallenge":
                                if (m.Groups.Count > 6)
                                {
                                    if (!int.TryParse(m.Groups[4].Value, out TargetChallenge))
                                        TargetChallenge = 0;
                                    target = CommunityMessageTarget.CHALLENGE;
                                }
                                break;

                            case "openprofile":
                                target = CommunityMessageTarget.PROFILE;
                                break;

                            case "opensettings":
                                target = CommunityMessageTarget.SETTINGS;
                                break;

                            case "openshop":
                                target = CommunityMessageTarget.SHOP;
                                break;

                            case "openmarina":
                                target = CommunityMessageTarget.MARINA;
                                break;

                            case "openschool":
                                target = CommunityMessageTarget.SCHOOL;
                                break;

                            case "openfriendlist":
                                target = CommunityMessageTarget.FRIENDLIST;
                                break;

                            case "openranking":
                                target = CommunityMessageTarget.RANKING;
                                break;

                            case "openprivate":
                                target = CommunityMessageTarget.PRIVATE;
                                break;

                            case "opennews":
                            // Any local host not listed above falls back to the news target.
                            default:
                                target = CommunityMessageTarget.NEWS;
                                break;
                        }
                }
                else target = CommunityMessageTarget.EXTERNAL_URL;
            }
        }

        // mode is rebuilt from scratch as the OR of every recognised string in the list.
        // Non-string entries and unknown names are ignored.
        mode = CommunityMessageMode.NONE;
        if (dictRoot.TryGetValue("mode", out obj))
        {
            List<object> list;
            if ((list = obj as List<object>) != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    obj = list[i];
                    string strMode;
                    if ((strMode = obj as string) != null)
                    {
                        switch (strMode)
                        {
                            case "message": mode |= CommunityMessageMode.MESSAGE; break;
                            case "announcement": mode |= CommunityMessageMode.ANNOUNCEMENT; break;
                        }
                    }
                }
            }
        }

        return this;
    }
}
