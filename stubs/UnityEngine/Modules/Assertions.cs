// Stand-in for UnityEngine.Assertions (engine, not rebuilt). src only imports the namespace.
namespace UnityEngine.Assertions
{
	internal static class NamespaceMarker { }
}
