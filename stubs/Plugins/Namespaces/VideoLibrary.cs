// Stand-in for the VideoLibrary namespace: src only imports the namespace VideoLibrary.
namespace VideoLibrary
{
	internal static class NamespacePlaceholder
	{
	}
}
