/*
 * One selectable boat row in a test popup. Setup fills the name, wires the button to report this
 * row back to the popup, starts unselected and requests the boat icon asynchronously. Setting
 * IsSelected keeps the check mark in step with the flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceEditorBoatSelector : MonoBehaviour
{
    private RaceEditorPopupTest m_popupTest;

    [SerializeField]
    private Image m_checkImage;
    [SerializeField]
    private TextMeshProUGUI m_labelBoatName;
    [SerializeField]
    private Button m_buttonSelect;
    [SerializeField]
    private Image m_boatImage;

    private bool m_isSelected;
    public GSBoatConfig BoatConfig { get; private set; }

    public bool IsSelected
    {
        get => m_isSelected;
        set
        {
            m_isSelected = value;
            m_checkImage.enabled = value;
        }
    }

    public void Setup( GSBoatConfig boatConfig, RaceEditorPopupTest popupTest )
    {
        // A missing config or popup hides the row and returns before any field is changed.
        if( boatConfig == null || popupTest == null )
        {
            gameObject.SetActive(false);
            return;
        }

        m_labelBoatName.text = boatConfig.General.Name;
        BoatConfig = boatConfig;
        m_popupTest = popupTest;

        // Removing old listeners first means setting up the same row again does not stack
        // callbacks.
        m_buttonSelect.onClick.RemoveAllListeners();
        m_buttonSelect.onClick.AddListener(_OnSelect);

        IsSelected = false;
        gameObject.SetActive(true);

        // The icon stays hidden until a texture arrives, and stays hidden when there is no
        // BundleManager or the load returns null.
        m_boatImage.enabled = false;
        BundleManager bundleManager = Singleton<BundleManager>.Instance;
        if( bundleManager == null )
        {
            return;
        }

        bundleManager.LoadTexture2D( "vrships-" + boatConfig.General.UnityTag, "icon", _OnImageLoaded, true );
    }

    private void _OnSelect()
    {
        m_popupTest.OnSelect( this );
    }

    private void _OnImageLoaded( Texture2D texture )
    {
        if( texture == null )
        {
            m_boatImage.enabled = false;
            return;
        }

        // The sprite covers the whole texture, with a centred pivot and 1 pixel per unit.
        m_boatImage.sprite = Sprite.Create( texture, new Rect( 0f, 0f, texture.width, texture.height ), new Vector2( 0.5f, 0.5f ), 1f );
        m_boatImage.enabled = true;
    }
}
