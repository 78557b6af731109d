// Stand-in for Microsoft.Phone.Shell.ShellTileData: what a tile shows; unset (null) values leave the tile as it is.
namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }
}
