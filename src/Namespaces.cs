// Namespaces that files name in a using directive although nothing is taken from them; one
// placeholder type each makes the directive valid. AlvaRen is imported everywhere, because some
// files in the global namespace derive from AlvaRen.DebugOption without importing it.
global using AlvaRen;

namespace AlvaRen.Client { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Advance { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Audio { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Computing { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Extensions { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Geography { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Maths { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Network { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Primitives { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Providers { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Race { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.Settings { internal static class NamespacePlaceholder { } }
namespace AlvaRen.Common.State { internal static class NamespacePlaceholder { } }
namespace Com.Alralin.Networks { internal static class NamespacePlaceholder { } }
namespace Company.GlobalCode { internal static class NamespacePlaceholder { } }
namespace Extensions { internal static class NamespacePlaceholder { } }
namespace Gameplay { internal static class NamespacePlaceholder { } }
namespace Hardware { internal static class NamespacePlaceholder { } }
namespace HWUI { internal static class NamespacePlaceholder { } }
namespace Purchasing { internal static class NamespacePlaceholder { } }
namespace ScriptableActionsData { internal static class NamespacePlaceholder { } }
namespace ServiceResponses { internal static class NamespacePlaceholder { } }
namespace Services.Backward { internal static class NamespacePlaceholder { } }
namespace Stores { internal static class NamespacePlaceholder { } }
namespace UI.Screens { internal static class NamespacePlaceholder { } }
namespace UI.SpriteClips { internal static class NamespacePlaceholder { } }
namespace VelneLix.CSharp { internal static class NamespacePlaceholder { } }
