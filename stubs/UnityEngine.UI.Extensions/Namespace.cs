// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions, not rebuilt). src only imports the namespace
// (FriendManager) and uses none of its types, so the namespace holds nothing but this marker.
namespace UnityEngine.UI.Extensions
{
	internal static class NamespaceMarker { }
}
