// Some files import these namespaces (AppData, BasePhoneApplicationPage,
// BlockedMessagesInTheadViewModel, PhoneBookPage) but use nothing from them; a namespace exists only
// while it holds a type, so each keeps an empty one.
namespace Nokia.SpamFilter.Common
{
    internal static class NamespaceHolder
    {
    }
}

namespace Nokia.SpamFilter.Common.Enum
{
    internal static class NamespaceHolder
    {
    }
}

namespace Nokia.SpamFilter.Common.Parser
{
    internal static class NamespaceHolder
    {
    }
}

namespace Nokia.SpamFilter.Utils
{
    internal static class NamespaceHolder
    {
    }
}

namespace Nokia.SpamFilter.UI.Enums
{
    internal static class NamespaceHolder
    {
    }
}

namespace Nokia.SpamFilter.UI.Views.Utils
{
    internal static class NamespaceHolder
    {
    }
}
