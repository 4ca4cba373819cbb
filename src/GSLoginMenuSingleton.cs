using GameSparks.Core;

using UnityEngine;
using Services.Backward;

public class GSLoginMenuSingleton : Singleton<GSLoginMenuSingleton>
{
  [SerializeField] private GameObject mainPopup = null;
  [SerializeField] private GameObject[] secondaryPopups = null;
  [SerializeField] private GameObject bg = null;
  [SerializeField] private GameObject fullBg = null;
  [SerializeField] private GameObject guestButton = null;
  [SerializeField] private Canvas canvas = null;

  [Header("Screen Popups")]
  [SerializeField] private GameObject ChangeNamePopup = null;
  [SerializeField] private GameObject ChangePassPopup = null;
  [SerializeField] private GameObject ChangeAccountPopup = null;

  private GameObject _screenToShow = null;
  private bool _guestSignIn = false;

  #region Properties

  public bool IsShowingMainScreen { get { return mainPopup.activeSelf; } }

  #endregion Properties

  #region Callbacks

  public void BackgroundClose()
  {
    if (!fullBg.activeSelf)
      Close();
  }

  public void Close()
  {
    bool screenFound = false;
    int i = -1;
    while (++i < secondaryPopups.Length && !screenFound)
    {
      if (secondaryPopups[i].activeSelf)
      {
        HideScreen(secondaryPopups[i]);
        screenFound = true;
      }
    }
    if (!screenFound)
      HideScreen(mainPopup);
  }
  #endregion Callbacks

  #region BackgroundMethods

  public void FullClose()
  {
    int i = -1;
    while (++i < secondaryPopups.Length)
    {
      if (secondaryPopups[i].activeSelf)
        HideScreen(secondaryPopups[i]);
    }

    HideScreen(mainPopup);
  }

  public void FullCloseIfNotAuthentified()
  {
    if (_guestSignIn == false)
    {
      if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.SceneController != null && Singleton<GameManager>.Instance.SceneController.IsFading)
      {
        Invoke("FullClose", Singleton<GameManager>.Instance.SceneController.MaxFadeTimeS);
      }
      else
      {
        FullClose();
      }
    }
  }

  private void _OnSignInGuestForSignUp(GameSparks.Api.Responses.AuthenticationResponse response)
  {
    _guestSignIn = false;

    Singleton<GameSparksManager>.Instance.loadScene = true;

    if (response != null)
    {
      ShowScreen(_screenToShow);
    }
    else
    {
      ShowDefaultScreen();
    }
  }

  public void ShowScreen(GameObject screen = null)
  {
#if UNITY_EDITOR
    Debug.Log("ShowScreen - authenticated ? " + GS.Authenticated + " > " + screen);
#endif

    if (Singleton<GameManager>.Instance.SceneController.CurrentScene != "Lobby")
      return;

    _screenToShow = screen;

    if (screen == null)
    {
      return;
    }

    canvas.GetComponent<FadeInOnEnable>().Show(false);

    if (screen != mainPopup && GameSparks.Core.GS.Authenticated == false)
    {
#if UNITY_EDITOR
      Debug.Log("ShowScreen with diff screen and not GS_Authenticated => Authenticate First ");
#endif
      // Must authenticate before showing the screen.
      _guestSignIn = true;
      Singleton<GameSparksManager>.Instance.loadScene = false;
      Singleton<GameSparksManager>.Instance.AuthenticateGuest(_OnSignInGuestForSignUp, true);
    }
    else
    {
      ScreenRegister screenRegister;
      if ((screenRegister = screen.GetComponent<ScreenRegister>()) != null)
      {
#if UNITY_EDITOR
        Debug.Log("ShowScreen - ScreenRegister " + m_shouldFullCloseOnCancelRegister + ">" + screenRegister);
#endif
        if (m_shouldFullCloseOnCancelRegister)
        {
          screenRegister.Open(ScreenRegister.Mode.Registration, OnRegistration, FullClose);
        }
        else
        {
          screenRegister.Open(ScreenRegister.Mode.Registration, OnRegistration, null);
        }
        m_shouldFullCloseOnCancelRegister = false;
      }
      else
      {
        screen.SetActive(true);

        // Put the background right behind.
        bg.transform.SetSiblingIndex(screen.transform.GetSiblingIndex() - 1);
      }
    }
  }

  public void ShowDefaultScreen()
  {
    bool isAuth = GameSparks.Core.GS.Authenticated;
#if UNITY_EDITOR
    Debug.Log("ShowDefaultScreen > authenticated ? " + isAuth + " => mainPopup");
#endif
    fullBg.SetActive(!isAuth);
    guestButton.SetActive(!isAuth);

    ShowScreen(mainPopup);
  }

  public void HideScreen(GameObject screen = null)
  {
    if (screen != null)
    {
      ScreenRegister screenRegister;
      if ((screenRegister = screen.GetComponent<ScreenRegister>()) != null)
      {
        screenRegister.Close(false);
      }
      else
      {
        screen.SetActive(false);
      }
    }

    // Show next screen.
    int nbPopupShown = 0;

    if (mainPopup.activeSelf)
    {
      bg.transform.SetSiblingIndex(mainPopup.transform.GetSiblingIndex());
      nbPopupShown++;
    }

    int i = -1;
    while (++i < secondaryPopups.Length)
    {
      if (secondaryPopups[i].activeSelf)
      {
        bg.transform.SetSiblingIndex(secondaryPopups[i].transform.GetSiblingIndex() - 1);
        nbPopupShown++;
      }
    }

    if (nbPopupShown == 0)
    {
      // Hide background.
      canvas.GetComponent<FadeInOnEnable>().Hide(true);
    }
  }
  #endregion BackgroundMethods

  #region Popups

  public void DisplayChangeNamePopup()
  {
    ShowScreen(ChangeNamePopup);
  }

  public void DisplayChangePassPopup()
  {
    ShowScreen(ChangePassPopup);
  }

  public void DisplayChangeAccountPopup()
  {
    ShowScreen(ChangeAccountPopup);
  }

  private bool m_shouldFullCloseOnCancelRegister = false;
  public void DisplayRegisterPopup(bool shouldFullCloseOnCancel)
  {
    m_shouldFullCloseOnCancelRegister = shouldFullCloseOnCancel;
    ShowScreen(Singleton<ScreenRegister>.Instance.gameObject);
  }

  public void HidePlayerInfoScreen()
  {
    if ((bool)SettingsScreen.Instance)
    {
      SettingsScreen.Instance.Hide();
    }
  }

  // On Registration Success
  public void OnRegistration()
  {
    if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.SceneController != null && Singleton<GameManager>.Instance.SceneController.IsFading)
    {
      Invoke("FullClose", Singleton<GameManager>.Instance.SceneController.MaxFadeTimeS);
    }
    else
    {
      FullClose();
    }
  }

  #endregion Popups
}
