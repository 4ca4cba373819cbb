// Stand-in for UnityEngine (engine, not rebuilt): immediate-mode drawing (GL) and editor gizmos. Nothing
// is drawn here, so the calls have no effect.
namespace UnityEngine
{
	public static class GL
	{
		public const int LINES = 1;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
