// Stand-in for the SimpleJSON library: src only imports the namespace SimpleJSON.
namespace SimpleJSON
{
	internal static class NamespacePlaceholder
	{
	}
}
