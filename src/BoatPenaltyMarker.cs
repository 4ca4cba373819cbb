/*
 * Animates a penalty marker in one of two modes. In arrow mode, each Update resets the marker's
 * world rotation and spins two arrow transforms about z at their own signed speeds. In exclamation
 * mode, the container is turned toward the main camera with Slerp smoothing, and the inner icon
 * copies the camera's angles. Setting DisplayMode switches which container is active, subject to
 * the allow flags and the level rule. Awake must run before that setter and Update, because it
 * caches the icon they use.
 */
using UnityEngine;

public class BoatPenaltyMarker : MonoBehaviour {
    public enum Mode {
        Arrows,
        ExclamationPoints
    }

    [Header("Arrows")]
    [SerializeField] private Transform arrows01;
    [SerializeField] private Transform arrows02;
    [SerializeField] private Transform m_arrowsContainer;
    [Header("Exclamation Points")]
    [SerializeField] private Transform m_explanationPointsContainer;

    private Transform m_explanationPoints;

    [SerializeField] private float arrows01RotSpeed = 100;
    [SerializeField] private float arrows02RotSpeed = -60;
    [SerializeField] private bool m_shouldAllowRotatingArrows;

    [SerializeField] private bool m_shouldAllowExclamationPoints;

    [SerializeField] private float m_lerpSpeed = 12;
    [SerializeField] private float m_minDistance = 12;

    public Mode DisplayMode {
        get { return m_mode; }
        set {
            m_mode = value;
            // Arrows stay hidden whatever the mode when they aren't allowed or when the level rule
            // has PenaltySpeedModeOn set.
            if (!m_shouldAllowRotatingArrows || GameplayManager.Instance.LevelConfig.Rule.PenaltySpeedModeOn)
                m_arrowsContainer.gameObject.SetActive(false);
            else
                m_arrowsContainer.gameObject.SetActive(value == Mode.Arrows);

            // When exclamation points aren't allowed, their container keeps its current state,
            // which Awake sets to inactive.
            if (m_shouldAllowExclamationPoints)
                m_explanationPointsContainer.gameObject.SetActive(value == Mode.ExclamationPoints);
        }
    }

    private Mode m_mode;

    void Awake() {
        m_mode = Mode.Arrows;
        // The exclamation container needs at least one child; the first child is the icon that
        // gets hidden and rotated.
        m_explanationPoints = m_explanationPointsContainer.GetChild(0);
        m_arrowsContainer.gameObject.SetActive(m_shouldAllowRotatingArrows);
        m_explanationPointsContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// On re-enable, the marker snaps straight to face the camera so it doesn't swing in from a
    /// stale rotation.
    /// </summary>
    void OnEnable() {
        if (m_mode == Mode.ExclamationPoints)
            _UpdateExclamationPoints(false);
    }

    void Update() {
        switch (m_mode) {
            case Mode.Arrows:
                // Clearing the world rotation keeps the arrows' orientation independent of how the
                // parent is turned.
                this.transform.rotation = Quaternion.identity;
                if (arrows01 != null)
                    arrows01.Rotate(0, 0, Time.deltaTime * arrows01RotSpeed);
                if (arrows02 != null)
                    arrows02.Rotate(0, 0, Time.deltaTime * arrows02RotSpeed);
                break;
            case Mode.ExclamationPoints:
                _UpdateExclamationPoints();
                break;
        }
    }

    private void _UpdateExclamationPoints(bool shouldLerp = true) {
        Camera cam = Camera.main;

        if (cam == null)
            return;

        Transform camTransform = cam.transform;

        // The icon shows only when the camera is farther than m_minDistance, 12 by default, so it
        // disappears close up.
        m_explanationPoints.gameObject.SetActive(Vector3.Distance(camTransform.position, m_explanationPoints.transform.position) > m_minDistance);

        if (!shouldLerp) {
            m_explanationPointsContainer.LookAt(camTransform);
            m_explanationPoints.eulerAngles = camTransform.eulerAngles;
            return;
        }

        // The rotation before LookAt is kept so the new facing can be blended toward. With
        // m_lerpSpeed 12 and a 1/60 s frame, t is 0.2, so each frame moves 20% of the way.
        // Quaternion.Slerp clamps t to 1 on long frames.
        var storedRotation = m_explanationPointsContainer.localRotation;
        m_explanationPointsContainer.LookAt(camTransform);
        m_explanationPointsContainer.localRotation = Quaternion.Slerp(storedRotation, m_explanationPointsContainer.localRotation,
                Time.deltaTime * m_lerpSpeed);

        m_explanationPoints.eulerAngles = camTransform.eulerAngles;
    }
}
