using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A queue holding at most maxLength items; adding to a full queue drops the oldest. Enumerates
/// oldest first.
/// </summary>
public class FixedSizedQueue<T> : IEnumerable<T>
{
	private readonly Queue<T> m_queue = new Queue<T>();
	private readonly int m_maxLength;

	public FixedSizedQueue(int maxLength)
	{
		m_maxLength = maxLength;
	}

	public void Add(T item)
	{
		m_queue.Enqueue(item);
		while (m_queue.Count > m_maxLength)
		{
			m_queue.Dequeue();
		}
	}

	public IEnumerator<T> GetEnumerator()
	{
		return m_queue.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
