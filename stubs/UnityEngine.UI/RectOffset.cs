// Stand-in for UnityEngine (engine, not rebuilt): RectOffset, the padding of the UI layout groups (its only
// caller here).
namespace UnityEngine
{
	[System.Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left;

		public int left { get { return m_Left; } set { m_Left = value; } }
	}
}
