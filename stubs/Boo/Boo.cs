// Stand-in for the Boo language runtime: the scripts import these namespaces but use nothing in them.
namespace Boo.Lang.Runtime
{
	internal static class Placeholder { }
}

namespace Boo.Lang.Runtime.DynamicDispatching
{
	internal static class Placeholder { }
}
