/*
 * Confirmation popup that shows an amount and a price, each with a currency icon looked up in
 * m_icons. Show resets state, fills icons and labels, stores one of two callback kinds and
 * activates m_container. The OK button invokes the stored callback and then hides, while the close
 * button and the blocker only hide. Hiding runs _Reset, which drops the callback, so it fires at
 * most once per Show.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupPurchaseConfirmation : MonoBehaviour
{
  [System.Serializable]
  public struct CurrencyIcon
  {
    public Sprite Sprite;
    public VirtualGoodType CurrencyType;
  }

  [SerializeField]
  protected CurrencyIcon[] m_icons;

  [SerializeField]
  protected GameObject m_container;
  [SerializeField]
  protected Image m_iconPrice;
  [SerializeField]
  protected Image m_iconAmount;
  [SerializeField]
  protected TextMeshProUGUI m_labelPrice;
  [SerializeField]
  protected TextMeshProUGUI m_labelAmount;

  protected System.Action<string> m_callbackShortCode;
  protected System.Action m_callbackEmpty;

  [SerializeField]
  protected SpriteSwapButton m_buttonOk;

  [SerializeField]
  protected SpriteSwapButton m_buttonClose;

  [SerializeField]
  protected Button m_buttonBlocker;

  protected bool m_isVisible = false;
  protected string m_shortCode;

  public bool Visible
  {
    get
    {
      return m_isVisible;
    }
    protected set
    {
      // Stores the flag and toggles the container in one step.
      m_container.SetActive(m_isVisible = value);
    }
  }

  private void Awake()
  {
    _Reset();
    Visible = false;
    m_buttonOk.ClickListener += _OnClick;
    m_buttonClose.ClickListener += Hide;
    // Clearing first leaves Hide as the blocker's only runtime listener.
    m_buttonBlocker.onClick.RemoveAllListeners();
    m_buttonBlocker.onClick.AddListener(Hide);
  }

  /// <summary>
  /// An empty shortCode means the callback is never invoked on OK.
  /// </summary>
  public void Show(string shortCode, System.Action<string> callback, int amount, float price, VirtualGoodType currencyTypeAmount, VirtualGoodType currencyTypePrice = VirtualGoodType.credits)
  {
    _Reset();
    _Setup(amount, price, currencyTypeAmount, currencyTypePrice);
    m_callbackShortCode = callback;
    m_shortCode = shortCode;
    Visible = true;
  }

  public void Show(System.Action callback, int amount, float price, VirtualGoodType currencyTypeAmount, VirtualGoodType currencyTypePrice)
  {
    _Reset();
    _Setup(amount, price, currencyTypeAmount, currencyTypePrice);
    m_callbackEmpty = callback;
    Visible = true;
  }

  protected void _Setup(int amount, float price, VirtualGoodType currencyTypeAmount, VirtualGoodType currencyTypePrice)
  {
    _SetIcon(currencyTypeAmount, m_iconAmount);
    // A missing price sprite returns before the labels are set, so they stay blank from _Reset. An
    // unassigned price Image counts as success.
    if (!_SetIcon(currencyTypePrice, m_iconPrice))
    {
      Debug.LogFormat(this, "Could not set price icon for currency {0}", currencyTypePrice.ToString());
      return;
    }
    if (m_labelAmount != null)
    {
      m_labelAmount.text = StringUtils.FloatToString(amount, 0, 1);
    }
    // Whole prices request 0 decimals and others 2; for example, 5 gives 0 and 4.99 gives 2.
    m_labelPrice.text = StringUtils.FloatToString(price, (uint)(Mathf.Floor(price) == price ? 0: 2), 1);
  }

  public void Hide(SpriteSwapButton button)
  {
    Hide();
  }
  public void Hide()
  {
    _Reset();
    Visible = false;
  }

  private bool _SetIcon(VirtualGoodType currencyType, Image image)
  {
    if (image == null)
      return true;
    Sprite spr = _GetIconSprite(currencyType);
    if (spr == null)
    {
      return false;
    }
    image.sprite = spr;
    return true;
  }
  private Sprite _GetIconSprite(VirtualGoodType currencyType)
  {
    int count = m_icons != null ? m_icons.Length : 0;
    for (int i = 0; i < count; i++)
    {
      CurrencyIcon currencyIcon;
      if ((currencyIcon = m_icons[i]).CurrencyType == currencyType)
        return currencyIcon.Sprite;
    }
    return null;
  }
  protected virtual void _Reset()
  {
    m_callbackShortCode = null;
    m_callbackEmpty = null;
    m_shortCode = null;
    if (m_iconAmount != null)
      m_iconAmount.sprite = null;
    m_iconPrice.sprite = null;
    m_labelPrice.text = null;
    if (m_labelAmount != null)
      m_labelAmount.text = null;
  }

  private void _OnClick(SpriteSwapButton button)
  {
    _OnClick();
  }

  /// <summary>
  /// Show stores only one callback kind, and _Reset has cleared the other.
  /// </summary>
  private void _OnClick()
  {
    if (m_callbackShortCode != null && !string.IsNullOrEmpty(m_shortCode))
      m_callbackShortCode.Invoke(m_shortCode);
    if (m_callbackEmpty != null)
      m_callbackEmpty.Invoke();
    Hide();
  }
}
