/*
 * Shows or hides its content Transform to follow a toggle's on/off state.
 */
using UnityEngine;

public class RaceEditorTab : MonoBehaviour
{
    [SerializeField] private Transform tabContent = null;

    #region method
    private void Awake()
    {
    }

    public void OnTabToggled(bool isOn)
    {
        tabContent.gameObject.SetActive(isOn);
    }
    #endregion method
}
