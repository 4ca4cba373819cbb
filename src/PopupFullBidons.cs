/*
 * Confirmation panel for the full-bidons warning. The opt-out toggle is unticked each time the
 * panel is enabled. Confirming stores the opt-out flag in PlayerPrefs when the toggle is ticked,
 * then asks the lobby manager to hide the enclosing popup.
 */
using UnityEngine;
using UnityEngine.UI;


public class PopupFullBidons : MonoBehaviour
{
    #region Unity inspector variables
#pragma warning disable


    [SerializeField]
    private Toggle m_toggleValue;


#pragma warning restore
    #endregion


    #region Lifecycle
    private void OnEnable()
    {
        _Reset();
    }
    #endregion


    #region Buttons
    private void _Reset()
    {
        m_toggleValue.isOn = false;
    }


    public void SendConfirm()
    {
        if (m_toggleValue.isOn)
        {
            PlayerPrefs.SetInt("accepted_full_bidons_warning", 1);
        }

        LobbyPopupsOverlayManager.Instance.Hide(GetComponentInParent<UI.PopupOverlay.PopupOverlayBase>());
    }
    #endregion
}
