/*
 * Shows the flag and league logo for the country code held in a Text label. OnEnable takes
 * PlayerManager's MNAInfos and runs Init 0.05 seconds later, so Init reads whatever the label
 * holds by then; OnDisable cancels a pending call. An icon is skipped when its Image is
 * unassigned, the country has no entry, or its URL is empty, and the flag also needs a valid
 * entry.
 */
using Services.GameSparks;
using UnityEngine;
using UnityEngine.UI;

public class LeagueSelectorItem : MonoBehaviour
{
  [SerializeField]
  Text countryCode = default;

  [SerializeField]
  Image flagIcon = default;

  [SerializeField]
  Image leagueIcon = default;

  MNAInfos MNAInfos;
  MNAInfo currentMNAInfo;

  private void OnEnable()
  {
    MNAInfos = PlayerManager.Instance.MNAInfos;
    Invoke("Init", 0.05f);
  }

  void Init()
  {
    MNAInfo? currentMNAInfoNullable = MNAInfos.GetInfoFromCountry(countryCode.text);
    if (currentMNAInfoNullable.HasValue)
    {
      currentMNAInfo = currentMNAInfoNullable.Value;
      if (flagIcon != null)
      {
        if (currentMNAInfo.IsValid)
        {
          var url = CountryHelper.GetFlagUrl(currentMNAInfo.country, CountryHelper.FlagSize.Fs64);
          if (!string.IsNullOrEmpty(url))
          {
            StartCoroutine(ImageUtils.LoadAndSetToImage(url,
                                                        flagIcon));
          }
        }
      }
      if (leagueIcon != null)
      {
        if (!string.IsNullOrEmpty(currentMNAInfo.logo))
        {
          StartCoroutine(ImageUtils.LoadAndSetToImage(
            currentMNAInfo.logo,
            leagueIcon));
        }
      }
    }
  }

  private void OnDisable()
  {
    CancelInvoke();
  }
}
