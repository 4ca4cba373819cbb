/*
 * Moves a shadow image on y as a slider value changes. A value of 1 puts it at m_startPositionY,
 * which Awake sets to 0, and a value of 0 puts it at -m_heightCourse.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarShadow : MonoBehaviour
{
  [SerializeField]
  private RectTransform m_shadowImageRectTransform;

  [SerializeField]
  private float m_heightCourse;

  [SerializeField]
  private float m_startPositionY;

  void Awake()
  {
    m_startPositionY = 0;
  }

  public void OnSlideValueChange(float value)
  {
    m_shadowImageRectTransform.anchoredPosition = new Vector2(m_shadowImageRectTransform.anchoredPosition.x, m_startPositionY - (m_heightCourse + m_startPositionY) * (1 - value));
  }
}
