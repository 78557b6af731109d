// Stand-in for the phone filtering service's interface version (RpcClientPrt.VersionInfo); 0.0 means the service has not started.
namespace Nokia.SpamFilter.RpcClientPrt
{
    public class VersionInfo
    {
        public int Major { get; set; }
        public int Minor { get; set; }
    }
}
