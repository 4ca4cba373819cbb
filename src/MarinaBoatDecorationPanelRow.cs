/*
 * Holds one row of decoration buttons for MarinaBoatDecorationPanel. It keeps m_numMaxButtons
 * button objects by cloning the first, fills them from a slice of decorations and reports each
 * filled slot's position as a ButtonIndex. Every frame it checks whether its rect lies inside the
 * viewport as seen by the UI camera. On a change it enables or disables its buttons, refreshing
 * them when they become enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarinaBoatDecorationPanelRow : MonoBehaviour {
    /// <summary>
    /// Row capacity, from 0 to 4. The panel reads the first row's value as the slice size for every
    /// row.
    /// </summary>
    [SerializeField]
    [Range(0, 4)]
    private int m_numMaxButtons = 4;

    [SerializeField] private List<MarinaBoatDecorationPanelRowButton> m_buttons = null;
    [SerializeField] private RectTransform m_viewportTransform = null;
    /// <summary>
    /// Tag that CameraUtils.GetCamera uses to find the camera for the viewport test.
    /// </summary>
    [SerializeField] private string m_uiCameraTag = "UICamera";

    private Camera m_cameraUI;

    private bool m_isInit = false;
    private RectTransform m_rectTransform;
    /// <summary>
    /// Last recorded visibility. _CheckEnability compares against it so buttons are touched only on
    /// a change.
    /// </summary>
    private bool m_shouldEnableButtons;

    public int NumMaxButtons { get { return m_numMaxButtons; } }

    private Camera _UICamera {
        get {
            if (m_cameraUI != null && !m_cameraUI.isActiveAndEnabled) {
                return m_cameraUI;
            }

            return m_cameraUI = CameraUtils.GetCamera(m_uiCameraTag);
        }
    }

    //------------------------------------------------------------------------//
    // GENERIC METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Component enabled.
    /// </summary>
    private void OnEnable() {
        // Inverting the stored value makes the check below see a change whenever visibility
        // matches what was last recorded, so that state is applied to the buttons again on enable.
        m_shouldEnableButtons = !m_shouldEnableButtons;

        _CheckEnability();
    }

    /// <summary>
    /// Component initialization.
    /// </summary>
    private void Awake() {
        m_rectTransform = GetComponent<RectTransform>();

        _Init();
    }

    /// <summary>
    /// Called when update is performed.
    /// </summary>
    private void Update() {
        _CheckEnability();
    }

    /// <summary>
    /// Sets the decorations of this row.
    /// </summary>
    /// <param name="decorations">Decorations.</param>
    public List<MarinaBoatDecorationPanel.ButtonIndex> Set(int rowIndex, List<BoatsDecorationsManager.Decoration> decorations, Action<BoatsDecorationsManager.Decoration> clickCallback, BoatsDecorationsManager.DecorationType decorationType) {
        // _Init returns at once after its first run, so calling it again here costs nothing.
        _Init();
        // Logs an error and trims the passed list in place down to the capacity. The panel passes
        // a GetRange copy, so its own list is untouched.
        if (decorations.Count > m_numMaxButtons) {
            Debug.LogErrorFormat("Too many displayers ({0}/{1})", decorations.Count, m_numMaxButtons);
            while (decorations.Count > m_numMaxButtons) {
                decorations.RemoveAt(decorations.Count - 1);
            }
        }

        List<MarinaBoatDecorationPanel.ButtonIndex> indexes = new List<MarinaBoatDecorationPanel.ButtonIndex>();
        MarinaBoatDecorationPanel.ButtonIndex buttonIndex;
        int numDecorations = decorations.Count;
        BoatsDecorationsManager.Decoration currentDecoration;
        // Buttons filled here start enabled only if the row already sits inside the viewport.
        m_shouldEnableButtons = m_rectTransform.IsContainedIn(m_viewportTransform, _UICamera);
        MarinaBoatDecorationPanelRowButton button;
        // Slots past the decoration count are hidden, and indexes come back only for filled slots,
        // in slot order.
        for (int i = 0; i < m_numMaxButtons; i++) {
            if (i < numDecorations) {
                button = m_buttons[i];
                button.gameObject.SetActive(true);
                button.enabled = m_shouldEnableButtons;
                button.Set(currentDecoration = decorations[i], clickCallback, decorationType);

                buttonIndex = new MarinaBoatDecorationPanel.ButtonIndex();
                buttonIndex.ButtonIndexInRow = i;
                buttonIndex.RowIndex = rowIndex;
                buttonIndex.DecorationId = currentDecoration._id;
                indexes.Add(buttonIndex);
            } else {
                m_buttons[i].gameObject.SetActive(false);
            }
        }
        return indexes;
    }

    /// <summary>
    /// Gets the button.
    /// </summary>
    /// <returns>The button.</returns>
    /// <param name="index">Index.</param>
    public MarinaBoatDecorationPanelRowButton GetButton(int index) {
        // Out-of-range indexes give null, which callers check for.
        if (index < 0 || index >= m_buttons.Count) {
            return null;
        }

        return m_buttons[index];
    }

    /// <summary>
    /// Deselects all buttons of this row.
    /// </summary>
    public void DeselectAll() {
        _Init();
        int numButtons = m_buttons.Count;
        for (int i = 0; i < numButtons; i++) {
            m_buttons[i].Toggle.ForceToggle(false);
        }
    }

    /// <summary>
    /// Inits this instance.
    /// </summary>
    private void _Init() {
        // Runs once: grows m_buttons to m_numMaxButtons by cloning the first button, then hides
        // and renames each slot. It needs at least one button in the list.
        if (m_isInit) {
            return;
        }

        int numButtons = m_buttons.Count;
        GameObject buttonGoModel = m_buttons[0].gameObject;
        for (int i = 0; i < m_numMaxButtons; i++) {
            GameObject buttonGo;
            MarinaBoatDecorationPanelRowButton button;
            if (i >= numButtons) {
                buttonGo = Instantiate(buttonGoModel);

                buttonGo.transform.SetParent(buttonGoModel.transform.parent, false);

                button = buttonGo.GetComponent<MarinaBoatDecorationPanelRowButton>();
                m_buttons.Add(button);
            } else {
                button = m_buttons[i];
                buttonGo = button.gameObject;
            }

            buttonGo.SetActive(false);

            buttonGo.name = string.Format("Button_{0}", i);
        }

        m_isInit = true;
    }

    /// <summary>
    /// Checks the enability.
    /// </summary>
    private void _CheckEnability() {
        bool formerValue = m_shouldEnableButtons;
        bool shouldEnableButtons;
        // Stores the new visibility at once, so the loop below runs only on the frame it flips.
        m_shouldEnableButtons = shouldEnableButtons = m_rectTransform.IsContainedIn(m_viewportTransform, _UICamera);
        if (shouldEnableButtons == formerValue) {
            return;
        }

        formerValue = m_shouldEnableButtons;
        int numButtons = m_buttons.Count;
        MarinaBoatDecorationPanelRowButton button;
        for (int i = 0; i < numButtons; i++) {
            // Every button gets the new state; buttons becoming enabled are also refreshed.
            shouldEnableButtons = formerValue;
            (button = m_buttons[i]).enabled = shouldEnableButtons;
            if (shouldEnableButtons) {
                button.Refresh(true);
            }
        }
    }
}
