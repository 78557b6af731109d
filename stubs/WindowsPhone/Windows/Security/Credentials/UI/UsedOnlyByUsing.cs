// Stand-in for the Windows.Security.Credentials.UI namespace, which the app only names in a using.
namespace Windows.Security.Credentials.UI
{
    internal static class UsedOnlyByUsing { }
}
