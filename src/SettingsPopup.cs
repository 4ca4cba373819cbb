/*
 * Settings popup that shows separate content for registered and unregistered players, decided by
 * GameSparksManager.IsPlayerRegistered. For registered players it fills a country dropdown from a
 * server list fetched once and cached in countries, preselecting the player's country.
 * shownCountries holds the entries actually in the dropdown, in the same order, so a dropdown
 * index maps to a country id. Saving sends a UserInfos carrying the chosen country; on success the
 * reply is merged into the player details and OnSettingsValidated fires, while an error shows a
 * generic popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;

using Services.GameSparks;

public class SettingsPopup : MonoBehaviour
{
    [Header("Info modifier")]
    [SerializeField] private TextMeshProUGUI mailText;
    [SerializeField] private Button mailButton;
    [SerializeField] private TextMeshProUGUI pseudoText;
    [SerializeField] private Button pseudoButton;
    [SerializeField] private Image pseudoAlreadyChangedImage;
    [SerializeField] private TextMeshProUGUI passText;
    [SerializeField] private Button passButton;
    [SerializeField] private Button sexButtonM;
    [SerializeField] private Button sexButtonF;
    [SerializeField] private UnityEngine.UI.Dropdown countryDropdown;
    [SerializeField] private Toggle infoVirtualToggle;
    [SerializeField] private Toggle infoPartnerToggle;
    [SerializeField] private Toggle CGU_Toggle;
    [SerializeField] private Button CGU_Button;

    [Header("Display and events")]
    [SerializeField] private GameObject unregisteredContent;
    [SerializeField] private GameObject registeredContent;

    /// <summary>
    /// Invoked only after the server accepts a save.
    /// </summary>
    [SerializeField]
    private UnityEvent OnSettingsValidated = new UnityEvent();

    /// <summary>
    /// Null until a fetch returns data; an empty list is kept as is, so later enables build a
    /// dropdown with no options.
    /// </summary>
    private List<DataCountry> countries = null;
    /// <summary>
    /// Index i here is dropdown option i.
    /// </summary>
    private List<DataCountry> shownCountries = new List<DataCountry>();
    private UserInfos newUserInfos;

    private void OnEnable()
    {
        if (Singleton<GameSparksManager>.Instance.IsPlayerRegistered)
        {
            if (unregisteredContent != null)
                unregisteredContent.SetActive(false);
            if (registeredContent != null)
                registeredContent.SetActive(true);

            // Unregistered players never reach Init, so no country list is fetched for them.
            Init();
        }
        else
        {
            if (unregisteredContent != null)
                unregisteredContent.SetActive(true);
            if (registeredContent != null)
                registeredContent.SetActive(false);

        }
    }

    private void Init()
    {
        if (countryDropdown != null)
        {
            if(countries == null)
            {
                // Disabled until InitCountriesDropDown runs; a null response leaves it disabled
                // and countries null, so the next enable fetches again.
                countryDropdown.interactable = false;
                Singleton<GameSparksManager>.Instance.GetCountries(InitCountries);
            }
            else
            {
                InitCountriesDropDown();
            }
            
        }

    }

    private void InitCountries(ResponseGetCountries response)
    {
        if (response == null || response.Data == null)
            return;
        countries = response.Data;

        if (countries.Count <= 0)
            return;

        InitCountriesDropDown();
    }

    private void InitCountriesDropDown()
    {
        countryDropdown.ClearOptions();
        shownCountries.Clear();
        List<UnityEngine.UI.Dropdown.OptionData> list = new List<UnityEngine.UI.Dropdown.OptionData>();
        // Stays -1 when the player's country isn't among the shown entries, leaving the dropdown
        // at its default position.
        int selectedIndex = -1;
        for (int i = 0; i < countries.Count; i++)
        {
            DataCountry country = countries[i];
            // Skipped entries are left out of shownCountries, which follows the dropdown positions.
            if (string.IsNullOrEmpty(country.name) || string.IsNullOrEmpty(country._id))
                continue;
            // Example: countries [A, unnamed, B] gives options A, B and shownCountries [A, B], so
            // index 1 means B.
            list.Add(new UnityEngine.UI.Dropdown.OptionData(country.name));
            shownCountries.Add(country);
            if (country._id == Singleton<GameSparksManager>.Instance.playerDetails.country)
                selectedIndex = shownCountries.Count - 1;

        }

        countryDropdown.AddOptions(list);

        if (selectedIndex >= 0)
            countryDropdown.value = selectedIndex;

        countryDropdown.interactable = true;

    }

    public void OnSaveSettings()
    {
        if (!Singleton<GameSparksManager>.Instance.IsPlayerRegistered)
            return;

        // Nothing is saved before the country list has loaded.
        if (countries == null)
            return;

        // Blocks an out-of-range index: with shownCountries empty and value 0, 0 < 1 returns.
        if (shownCountries.Count < countryDropdown.value + 1)
            return;

        // Only the country is set on top of FromDefault, and newUserInfos is kept for the reply
        // handler to merge.
        newUserInfos = new UserInfos().FromDefault();
        newUserInfos.country = shownCountries[countryDropdown.value]._id;

        Singleton<GameSparksManager>.Instance.SetUserInfos(OnUserInfosSet, newUserInfos);
        // The local country is updated right away, before the reply, and stays changed even if the
        // reply has an error.
        Singleton<GameSparksManager>.Instance.playerDetails.country = newUserInfos.country;
    }


    private void OnUserInfosSet(ResponseSetUserInfos response)
    {
        // A null reply is dropped with no popup and no event.
        if (response == null)
            return;

        if (response.HasError)
        {
            Debug.LogWarning("Error: " + response.ErrorMessage);
            Singleton<GenericPopupDialog>.Instance.Show(
                                        Singleton<TranslationManager>.Instance.Get("error_generic_title"),
                                        Singleton<TranslationManager>.Instance.Get("error_generic"),
                                        null);
        }
        else
        {
            PlayerDetails playerDetails = Singleton<GameSparksManager>.Instance.playerDetails;
            // Merges the newUserInfos from the latest OnSaveSettings, then hands the details to
            // PlayerManager to refresh.
            playerDetails.MergeWith(newUserInfos);
            Singleton<PlayerManager>.Instance.RefreshPlayerDetails(playerDetails);

            if (OnSettingsValidated != null)
                OnSettingsValidated.Invoke(); 
 
            
        }
    }

    private void OnDisable()
    {
        // Only the unregistered content is hidden; the registered content keeps its state until
        // the next OnEnable sets it.
        if (unregisteredContent != null)
            unregisteredContent.SetActive(false);
    }

}
