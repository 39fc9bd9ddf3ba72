// Stand-in for the Full Inspector asset: src only imports the namespace FullInspector.
namespace FullInspector
{
	internal static class NamespacePlaceholder
	{
	}
}
