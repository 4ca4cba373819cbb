/*
 * User platform ids: WEB 0 (the default), IOS 1, ANDROID 2.
 */
namespace AlvaRen.Common.Protocol
{
    public enum PropertyUserPlatform
    {
        WEB = 0,
        IOS = 1,
        ANDROID = 2
    }
}
