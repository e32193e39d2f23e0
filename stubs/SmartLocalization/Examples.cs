// Stand-in for the SmartLocalization library's examples namespace: the scripts import it but use nothing in it.
namespace SmartLocalization.Examples
{
	internal static class Placeholder { }
}
