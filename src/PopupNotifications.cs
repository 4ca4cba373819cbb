using UnityEngine;
using TMPro;
using Extensions;


public class PopupNotifications : MonoBehaviour
{
    #region Unity inspector variables
#pragma warning disable


    [SerializeField]
    private TextMeshProUGUI m_labelContent;

    [SerializeField]
    private OpenLink m_openLink;

    [SerializeField]
    private SpriteSwapButton m_helpButton;


#pragma warning restore
    #endregion


    #region Lifecycle
    private void OnEnable()
    {
        m_labelContent.richText = true;

        _Reset();

        var trm = TranslationManager.Instance;
        if (trm == null)
        {
            return;
        }

        string trLang = trm.CurrentLanguage.GetCode();
        m_openLink.url = "https://support.google.com/nexus/answer/6111294?hl=" + (trLang != "__UNKNOWN__" ? trLang : "en");
        m_helpButton.IsEnabled = m_openLink.url.Length > 0;

        string key = "lobby_popup_notifications_content";
#if UNITY_IOS
        key = "lobby_popup_notifications_content_ios";
#elif UNITY_ANDROID
        key = "lobby_popup_notifications_content_android";
#endif
        string countryFull = trm.Get(key, trm.Get("game_name_main", string.Empty, "VR Inshore"), string.Empty);
        m_labelContent.text = countryFull;
    }

    
    private void _Reset()
    {
        m_helpButton.IsEnabled = false;
        m_labelContent.text = string.Empty;
        m_openLink.url = string.Empty;
    }
    #endregion


    #region Buttons
#if UNITY_ANDROID
    public void OpenNotificationSettings()
    {
#if UNITY_EDITOR
        return;
#endif

        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            string packageName = currentActivity.Call<string>("getPackageName");

            using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
            using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
            using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
            {
                intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
                currentActivity.Call("startActivity", intentObject);
            }
        }
    }
#endif
    #endregion
}
