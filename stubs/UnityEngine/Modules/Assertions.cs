// Stand-in for UnityEngine.Assertions (engine, not rebuilt). src only imports the namespace.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition) { if (!condition) Debug.LogError("Assertion failed. Value was False"); }
	}
}
