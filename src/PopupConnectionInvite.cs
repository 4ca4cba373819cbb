using UnityEngine;
using Extensions;
using UI.PopupOverlay;


public class PopupConnectionInvite : PopupOverlayBase
{
    public const string PLAYERPREFSKEY_FORMAT_TS_START_FORMAT = "obraren.{0}.connectioninvite.tsstart";
    public const string PLAYERPREFSKEY_FORMAT_TS_NEXT_FORMAT = "obraren.{0}.connectioninvite.tsnext";

    /// <summary>
    /// Days are whole UTC days since the epoch. The first call stores the start day and schedules
    /// the first invite 10 days later. After that, invites come daily until 17 days have passed
    /// since the start, and weekly from then on.
    /// </summary>
    public static bool ShouldShow(string userId)
    {
        // Concat user ID to player prefs keys
        string playerPrefsKeyTsStart = string.Format(PLAYERPREFSKEY_FORMAT_TS_START_FORMAT, userId);
        string playerPrefsKeyTsNext = string.Format(PLAYERPREFSKEY_FORMAT_TS_NEXT_FORMAT, userId);

        // Retrieve timestamps
        int tsNow = (int)(TimeUtils.UnixTimeStampNowSecsUncorrected / 86400L);
        int tsStart = tsNow;
        int tsStartPrefs = PlayerPrefs.GetInt(playerPrefsKeyTsStart, tsStart);
        int tsNext = tsStartPrefs + 10;
        int tsNextPrefs = PlayerPrefs.GetInt(playerPrefsKeyTsNext, tsNext);

        bool needsSaving = false;

        // Set latest timestamp for start, next is set after we're done
        if (tsStartPrefs == tsStart)
        {
            // The start day is written only when it equals today, which is always true the first
            // time.
            PlayerPrefs.SetInt(playerPrefsKeyTsStart, tsStartPrefs);
            needsSaving = true;
        }
        
        // Set timestamp for next time
        if (tsNextPrefs == tsNext)
        {
            PlayerPrefs.SetInt(playerPrefsKeyTsNext, tsNextPrefs);
            needsSaving = true;
        }

        // Don't show
        if (tsNextPrefs < 0 || tsNow < 0 || tsNextPrefs > tsNow)
        {
            Debug.LogFormat("Registration invite popup will be shown in {0} days".ColorTo("f2ad24"), (tsNextPrefs - tsNow).ToString());
            if (needsSaving)
            {
                PlayerPrefs.Save();
            }
            return false;
        }

        // Show
        if (tsNow < int.MaxValue)
        {
            // Next time:
            // 1 day later during the first 17 days since the start
            // 7 days later once at least 17 days have passed since the start
            tsNextPrefs = tsNow - tsStartPrefs >= 17 ? tsNow + 7 : tsNow + 1;
        }
        Debug.LogFormat("Showing registration invite popup, next one will be in {0} days".ColorTo("f2ad24"), (tsNextPrefs - tsNow).ToString());
        PlayerPrefs.SetInt(playerPrefsKeyTsNext, tsNextPrefs);
        PlayerPrefs.Save();
        return true;
    }

    public void OpenRegisterPopup()
    {
        GSLoginMenuSingleton.Instance.DisplayRegisterPopup(true);
    }
}
