/*
 * In observation mode, Awake hides every object in OffWhenSpectator and shows every object in
 * OnWhenSpectator, skipping null entries; in any other mode the component disables itself, and
 * without a NetworkManager instance nothing changes.
 */
using UnityEngine;

public class SpectatorManager : Singleton<SpectatorManager> {

  public GameObject[] OffWhenSpectator;
  public GameObject[] OnWhenSpectator;

  void Awake()
  {
	  if (NetworkManager.Instance != null)
    {
      if (NetworkManager.Instance.GameMode == NetworkManager.Mode.Observation)
      {
        this.ToggleSpectatorMode();
      }
      else
      {
        this.enabled = false;
      }
    }
  }

  void ToggleSpectatorMode()
  {
    foreach (GameObject go in OffWhenSpectator)
    {
      if (go != null)
      {
        go.SetActive(false);
      }
    }

    foreach (GameObject go in OnWhenSpectator)
    {
      if (go != null)
      {
        go.SetActive(true);
      }
    }
  }
}
