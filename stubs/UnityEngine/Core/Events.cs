// Stand-in for UnityEngine.Events (engine, not rebuilt): UnityEvent and UnityAction. Listeners added in
// code are called in order; scenes (and their persistent listeners) are not written.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] readonly List<Delegate> m_calls = new List<Delegate>();

		protected void Add(Delegate d) { if (d != null) m_calls.Add(d); }
		protected void Remove(Delegate d) { m_calls.RemoveAll(c => c.Equals(d)); }
		protected Delegate[] Calls { get { return m_calls.ToArray(); } }

		public void RemoveAllListeners() { m_calls.Clear(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction c in Calls) c(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls) c(arg0); }
	}
}
