using UnityEngine;

/// <summary>
/// A rolling debug graph of one value over time. IsEnabled shows or hides the graph root; pushed
/// values are kept, up to the data set's limit, while it is hidden.
/// </summary>
public class TimeGraph : MonoBehaviour
{
	[SerializeField] private GameObject m_graphRoot;
	[SerializeField] private int m_maxEntries = 600;
	[SerializeField] private TimeGraphDataSet m_dataSet = new TimeGraphDataSet(Color.green);

	public bool IsEnabled
	{
		set
		{
			if (m_graphRoot != null)
			{
				m_graphRoot.SetActive(value);
			}
		}
	}

	public void PushData(float value)
	{
		m_dataSet.SetMaxEntries(m_maxEntries);
		m_dataSet.PushData(value);
	}
}
