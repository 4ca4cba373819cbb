/*
 * While any object carrying this component is enabled, the CurrenciesManager instance is told to
 * Hide. It is told to Show again only when no other such object is still active. OnDisable passes
 * its own object to IsAnyActive as an exception, because the component can be disabled while its
 * object stays active.
 */
using System.Collections.Generic;
using UnityEngine;

public class CurrencyActiveSwitch : MonoBehaviour
{
  public static bool IsAnyActive(params GameObject[] exceptions)
  {
    List<GameObject> exceptionsFiltered = new List<GameObject>(exceptions);
    CurrencyActiveSwitch[] currencyActiveSwitch = FindObjectsOfType<CurrencyActiveSwitch>();
    int count = currencyActiveSwitch != null ? currencyActiveSwitch.Length : 0;
    for (int i = 0; i < count; i++)
    {
      GameObject go;
      if ((go = currencyActiveSwitch[i].gameObject) == null || exceptionsFiltered.Contains(go))
        continue;
      // This checks the object's own active flag, not activeInHierarchy, so a switch under an
      // inactive parent still counts.
      if (go.activeSelf)
        return true;
    }
    return false;
  }

  void OnEnable()
  {
    CurrenciesManager currenciesManager = CurrenciesManager.Instance;
    if (currenciesManager != null)
      currenciesManager.Hide();
  }

  void OnDisable()
  {
    CurrenciesManager currenciesManager = CurrenciesManager.Instance;
    if (currenciesManager != null && !IsAnyActive(gameObject))
      currenciesManager.Show();
  }
}
