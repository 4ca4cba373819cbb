/*
 * Shows an error by stopping the animation, setting the label text, then replaying it.
 */
using TMPro;
using UnityEngine;
[System.Serializable]
public class SetupError {

    [SerializeField] MoveToBackAndForth m_anim;
    [SerializeField] TextMeshProUGUI m_label;

    public void Show(string text) {
        m_anim.Stop();
        m_label.text = text;
        m_anim.Play();
    }
}
