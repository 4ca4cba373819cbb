/*
 * One row in the wind list. It shows a config's description, shows a check image while selected,
 * and reports clicks to its RaceEditorPopupWind.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceEditorWindSelector : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_windName;
    [SerializeField] private Image m_checkImage;
    [SerializeField] private Button m_buttonSelect;

    private RaceEditorPopupWind m_popupWind;
    private bool m_isSelected;

    #region methods
    public void Setup(GSWindConfig windConfig, RaceEditorPopupWind windPopup)
    {
        // With a null config or popup, the row hides itself and stays unbound.
        if (windConfig == null || windPopup == null)
        {
            gameObject.SetActive(false);
            return;
        }

        WindConfig = windConfig;

        m_popupWind = windPopup;

        m_buttonSelect.onClick.RemoveAllListeners();
        m_buttonSelect.onClick.AddListener(_OnSelect);

        IsSelected = false;
        m_windName.text = windConfig.description;
        gameObject.SetActive(true);
    }
    #endregion methods

    #region properties
    public GSWindConfig WindConfig { get; private set; }
    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            m_isSelected = value;
            m_checkImage.enabled = value;
        }
    }
    #endregion properties

    #region private
    private void _OnSelect()
    {
        // The row clears itself before calling the popup. The popup then clears every row and
        // marks this one, so the check ends up set.
        IsSelected = false;
        m_popupWind.OnSelect(this);
    }
    #endregion private
}
