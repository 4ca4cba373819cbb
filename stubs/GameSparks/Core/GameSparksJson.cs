// Stand-in for the GameSparks SDK (not served here): the GameSparksJson namespace, which src imports
// (ScreenCertified.cs) but takes nothing from.
namespace GameSparksJson
{
	internal static class NamespaceMarker { }
}
