/*
 * Button hook that opens the login popup on its default screen.
 */
using UnityEngine;

public class LogInAsGuest : MonoBehaviour {

	
	public void OpenGSLoginPopup()
    {
        Singleton<GSLoginMenuSingleton>.Instance.ShowDefaultScreen();
    }
}
