/*
 * One row of the load popup for a saved race course. Setup shows the description, keeps the course
 * JSON for the popup to read, and sends button clicks to the popup's OnSelect with this row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceEditorRaceCourseSelector : MonoBehaviour
{
    private RaceEditorPopupLoad m_popupLoad;

    [SerializeField]
    private TextMeshProUGUI m_labelDesc;
    [SerializeField]
    private Image m_checkImage;
    [SerializeField]
    private Button m_buttonSelect;

    private bool m_isSelected;

    public string JsonData { get; private set; }
    public bool IsSelected
    {
        get => m_isSelected;
        set
        {
            m_isSelected = value;
            m_checkImage.enabled = value;
        }
    }

    public void Setup( string description, string jsonData, RaceEditorPopupLoad popupLoad )
    {
        // An empty description or empty JSON counts as invalid and hides the row, leaving its
        // earlier data in place.
        if( string.IsNullOrEmpty(description) || string.IsNullOrEmpty(jsonData) || popupLoad == null )
        {
            gameObject.SetActive(false);
            return;
        }

        m_labelDesc.text = description;
        JsonData = jsonData;
        m_popupLoad = popupLoad;

        // Clearing listeners first means reusing the row never registers the handler twice.
        m_buttonSelect.onClick.RemoveAllListeners();
        m_buttonSelect.onClick.AddListener(_OnSelect);

        IsSelected = false;
        gameObject.SetActive(true);
    }

    private void _OnSelect()
    {
        m_popupLoad.OnSelect( this );
    }
}
