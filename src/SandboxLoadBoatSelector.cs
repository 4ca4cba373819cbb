/*
 * One row in the sandbox boat list. Setup fills in the boat name and wires the row's button to
 * report itself to the panel's OnSelect. It starts the row unselected and asks BundleManager for
 * the boat's icon texture, which _OnImageLoaded turns into a sprite. AssetBundleName is built the
 * same way as the icon's bundle name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SandboxLoadBoatSelector : MonoBehaviour
{
    public GSBoatConfig BoatConfig { get; private set; }
    public string AssetBundleName
    {
        get
        {
            // Null until Setup receives a config, so an unset row never matches the panel's
            // non-empty name lookup.
            if (BoatConfig == null)
            {
                return null;
            }

            return "vrships-" + BoatConfig.General.UnityTag;
        }
    }

    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            m_isSelected = value;
            // The check mark's visibility always follows the selection state.
            m_checkImage.enabled = value;
        }
    }

    [SerializeField]
    private Image m_checkImage;
    [SerializeField]
    private TextMeshProUGUI m_labelBoatName;
    [SerializeField]
    private Button m_buttonSelect;
    [SerializeField]
    private Image m_boatImage;

    private SandboxLoadBoatPanel m_loadPanel;

    private bool m_isSelected;

    public void Setup(GSBoatConfig boatConfig, SandboxLoadBoatPanel loadPanel)
    {
        if(boatConfig == null)
        {
            gameObject.SetActive(false);
            return;
        }

        m_labelBoatName.text = boatConfig.General.Name;

        m_loadPanel = loadPanel;
        BoatConfig = boatConfig;

        // Listeners are cleared first so calling Setup again on the same row does not register a
        // second click handler.
        m_buttonSelect.onClick.RemoveAllListeners();
        m_buttonSelect.onClick.AddListener(_OnSelect);

        IsSelected = false;
        
        gameObject.SetActive(true);
        // The icon stays hidden until a texture arrives, and also when BundleManager is absent or
        // returns null.
        m_boatImage.enabled = false;

        BundleManager bundleManager = Singleton<BundleManager>.Instance;
        if (bundleManager == null)
        {
            return;
        }
        bundleManager.LoadTexture2D("vrships-" + boatConfig.General.UnityTag, "icon", _OnImageLoaded, true);
    }

    private void _OnSelect()
    {
        m_loadPanel.OnSelect(this);
    }

    private void _OnImageLoaded(Texture2D texture)
    {
        if(texture == null)
        {
            m_boatImage.enabled = false;
            return;
        }
        // Uses the full texture with a centred pivot and one pixel per unit.
        m_boatImage.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
        m_boatImage.enabled = true;
    }
}
