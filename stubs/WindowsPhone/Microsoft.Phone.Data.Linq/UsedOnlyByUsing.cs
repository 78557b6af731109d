// Stand-in for the Microsoft.Phone.Data.Linq namespace, which the app only names in a using.
namespace Microsoft.Phone.Data.Linq
{
    internal static class UsedOnlyByUsing { }
}
