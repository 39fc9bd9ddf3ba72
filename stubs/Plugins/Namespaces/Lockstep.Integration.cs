// Stand-in for the Lockstep framework: src only imports the namespace Lockstep.Integration.
namespace Lockstep.Integration
{
	internal static class NamespacePlaceholder
	{
	}
}
