using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Horizontal list of equal items in a ScrollRect that can be brought to one item: the active
/// children of the content are the items, evenly spread over the horizontal normalized position.
/// The move is immediate or eased over m_animTimeS seconds.
/// </summary>
public class AutoScrollListHorizontal : MonoBehaviour
{
	[SerializeField]
	private ScrollRect m_scrollRect = null;
	[SerializeField]
	private float m_animTimeS = 0.4f;

	private float m_startPosition;
	private float m_targetPosition;
	private float m_elapsedS = -1f;

	public void GoToItemIndex(int index, bool immediate)
	{
		if (m_scrollRect == null || m_scrollRect.content == null)
		{
			return;
		}

		int numItems = 0;
		foreach (Transform child in m_scrollRect.content)
		{
			if (child.gameObject.activeSelf)
			{
				++numItems;
			}
		}

		index = Mathf.Clamp(index, 0, Mathf.Max(numItems - 1, 0));
		m_targetPosition = numItems > 1 ? (float)index / (numItems - 1) : 0f;

		if (immediate || m_animTimeS <= 0f)
		{
			m_elapsedS = -1f;
			m_scrollRect.horizontalNormalizedPosition = m_targetPosition;
			return;
		}

		m_startPosition = m_scrollRect.horizontalNormalizedPosition;
		m_elapsedS = 0f;
	}

	private void Update()
	{
		if (m_elapsedS < 0f)
		{
			return;
		}

		m_elapsedS += Time.deltaTime;
		float t = Mathf.Clamp01(m_elapsedS / m_animTimeS);
		m_scrollRect.horizontalNormalizedPosition = Mathf.Lerp(m_startPosition, m_targetPosition, t * t * (3f - 2f * t));
		if (t >= 1f)
		{
			m_elapsedS = -1f;
		}
	}
}
