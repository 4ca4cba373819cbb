// Stand-in for UnityEngine (engine, not rebuilt): Animator. Nothing is animated; the parameters set are kept
// and read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

		public void SetBool(string name, bool value) { m_Parameters[name] = value; }
		/// <summary>A trigger stays set until a transition (none here) or ResetTrigger consumes it.</summary>
		public void SetTrigger(string name) { m_Parameters[name] = true; }
	}
}
