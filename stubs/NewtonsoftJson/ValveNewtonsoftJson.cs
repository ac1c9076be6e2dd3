// Stand-in for Valve's copy of Json.NET (Valve.Newtonsoft.Json, .Converters, .Linq), which would hand on to the Newtonsoft.Json package: src/ imports these namespaces but calls nothing in them, so they hold no public member.
namespace Valve.Newtonsoft.Json
{
	internal static class NamespaceHolder
	{
	}
}

namespace Valve.Newtonsoft.Json.Converters
{
	internal static class NamespaceHolder
	{
	}
}

namespace Valve.Newtonsoft.Json.Linq
{
	internal static class NamespaceHolder
	{
	}
}
