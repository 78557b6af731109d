// Stand-in for the System.Device.Location namespace, which the app only names in a using.
// Note: this makes "Device" inside any System.* namespace mean System.Device; stand-in code there
// names the host glue as PhoneStandIn.Device (or puts "using PhoneStandIn;" inside its namespace block).
namespace System.Device.Location
{
    internal static class UsedOnlyByUsing { }
}
