// Stand-in for UnityEngine (engine, not rebuilt): coroutine handles and yield instructions; EngineLoop runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Root;
		internal string MethodName;
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal bool Done;
		internal int Phase, ResumeFrame;
		internal float ResumeTime;
		internal Coroutine WaitFor;
		internal AsyncOperation WaitOp;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return m_predicate(); } }
	}

	/// <summary>A job that ends later; a coroutine yielding it waits for isDone.</summary>
	public class AsyncOperation : YieldInstruction
	{
		bool m_done;
		public bool isDone { get { return m_done; } }
		public event Action<AsyncOperation> completed;

		/// <summary>Marks the operation done (called by the engine and the stand-ins that run it).</summary>
		public void Complete()
		{
			if (m_done) return;
			m_done = true;
			completed?.Invoke(this);
		}
	}
}
