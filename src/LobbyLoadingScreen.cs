/*
 * Shows a full-screen loading overlay through a CanvasGroup and drives its fade from the player's
 * loading state. Each frame, Update polls PlayerManager to set m_isShowing, then moves alpha
 * toward 1 or 0 at m_fadeSpeed per second. A minimum delay, re-armed when a new load begins, keeps
 * the overlay from fading out sooner than m_fadeOutMinDelayS after it appears.
 */
using UnityEngine;

/// <summary>
/// Manage the show Status of the Loading Screen canvas.
/// </summary>
public class LobbyLoadingScreen : MonoBehaviour
{
  #region Serializable

  [SerializeField]
  private CanvasGroup m_canvasGroup = null;

  [SerializeField]
  private float m_fadeSpeed = 5.0f;

  [SerializeField]
  private float m_fadeOutMinDelayS = 1.0f;

  #endregion Serializable

  #region Private
  private bool m_isShowing = false;

  private float m_currentFadeOutDelayS = 0.0f;
  #endregion Private

  #region Life Cycle

  /// <summary>
  /// Starts visible, blocking input and with the delay armed, so the first frames are covered
  /// before any loading state is read.
  /// </summary>
  private void Awake()
  {
    m_canvasGroup.gameObject.SetActive(true);

    m_canvasGroup.blocksRaycasts = true;
    m_canvasGroup.alpha = 1.0f;

    m_isShowing = true;
    m_currentFadeOutDelayS = m_fadeOutMinDelayS;
  }

  /// <summary>
  /// Follows the player's loading. While showing, alpha rises and the minimum delay counts down.
  /// After end of loading, the overlay keeps fading in until that delay has run out, then fades out.
  /// </summary>
  private void Update()
  {
    PlayerManager playerManager = Singleton<PlayerManager>.Instance;
    if (playerManager != null)
    {
      if (playerManager.CheckIfLoading())
      {
        _OnStartLoading();
      }
      else if (playerManager.IsLobbyLoaded)
      {
        _OnEndLoading();
      }
    }

    if (m_isShowing)
    {
      _IncreaseAlpha();
      _CheckFadeOutDelay();
    }
    else
    {
      if (!_CheckFadeOutDelay())
      {
        _IncreaseAlpha();
      }
      else
      {
        _DecreaseAlpha();
      }
    }
  }

  #endregion Life Cycle

  #region Private Methods
  private void _IncreaseAlpha()
  {
    if (m_canvasGroup.alpha < 1.0f)
    {
      // With the default speed of 5, a fade from 0 to 1 takes about 0.2 seconds.
      m_canvasGroup.alpha += m_fadeSpeed * Time.deltaTime;

      if (m_canvasGroup.alpha >= 1.0f)
      {
        m_canvasGroup.alpha = 1.0f;
      }
    }
  }

  private void _DecreaseAlpha()
  {
    if (m_canvasGroup.alpha > 0.0f)
    {
      m_canvasGroup.alpha -= m_fadeSpeed * Time.deltaTime;

      if (m_canvasGroup.alpha <= 0.0f)
      {
        m_canvasGroup.alpha = 0.0f;
        // Once fully transparent, input passes through and the overlay object is deactivated;
        // _OnStartLoading reactivates it.
        m_canvasGroup.blocksRaycasts = false;

        m_canvasGroup.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Returns false while delay time remains and true once it has run out, including on every call
  /// after it reached zero.
  /// </summary>
  private bool _CheckFadeOutDelay()
  {
    if (m_currentFadeOutDelayS > 0.0f)
    {
      m_currentFadeOutDelayS -= Time.deltaTime;

      if (m_currentFadeOutDelayS <= 0.0f)
      {
        m_currentFadeOutDelayS = 0.0f;
        return true;
      }
      return false;
    }
    return true;
  }

  private void _OnStartLoading()
  {
    // Ignoring repeat calls keeps the delay from being re-armed every frame while a load is in
    // progress.
    if (m_isShowing)
    {
      return;
    }

    m_currentFadeOutDelayS = m_fadeOutMinDelayS;
    m_canvasGroup.blocksRaycasts = true;

    m_isShowing = true;

    m_canvasGroup.gameObject.SetActive(true);
  }

  private void _OnEndLoading()
  {
    if (!m_isShowing)
    {
      return;
    }

    m_isShowing = false;
  }
  #endregion Private Methods
}
