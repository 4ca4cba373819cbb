/*
 * Hides its object after a timed delay or on the first left click, using a FadeOutToDeactivate
 * component when one is present. m_isDisabling makes Disable act once per activation, and
 * OnDisable resets it for the next one.
 */
using UnityEngine;

public class DeactivationHelper : MonoBehaviour
{
  [SerializeField]
  [Range(0.0f, 20.0f)]
  private float deactivateAfterDelay = 5f;

  [SerializeField]
  private bool deactivateOnAnyClick = true;

  private FadeOutToDeactivate m_fadeOutComp;
  private bool m_isDisabling;

  private void Awake()
  {
    m_fadeOutComp = GetComponent<FadeOutToDeactivate>();
  }

  void OnEnable()
  {
    // A delay of 0 leaves only the click path.
    if (deactivateAfterDelay > 0.0f)
    {
      Invoke("Disable", deactivateAfterDelay);
    }

  }

  void Update()
  {
    if (m_isDisabling)  return;

    if (deactivateOnAnyClick && Input.GetMouseButtonDown(0))
    {
      Disable();
    }
  }

  public void Disable()
  {
    if (m_isDisabling) return;

    // Cancelling here stops the timer from firing again after a click has already triggered the
    // disable.
    CancelInvoke("Disable");
    m_isDisabling = true;
    if (m_fadeOutComp != null)
    {
      m_fadeOutComp.Deactivate();
    }
    else
    {
      gameObject.SetActive(false);
    }
  }

  private void OnDisable()
  {
    CancelInvoke("Disable");
    m_isDisabling = false;
  }
}
