// Stand-in for the CielaSpike "Thread Ninja" helper: src only names its namespace in a using line and calls
// nothing from it, so the namespace is all there is.
namespace CielaSpike
{
	internal static class Ninja { }
}
