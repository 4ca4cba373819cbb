/*
 * Shows the player's nickname each time the object is enabled, if PlayerManager exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class NicknameHelper : TextHelper
{
    private void OnEnable()
    {
        if(Singleton<PlayerManager>.Instance)
            SetText(Singleton<PlayerManager>.Instance.Nickname);
    }
}
