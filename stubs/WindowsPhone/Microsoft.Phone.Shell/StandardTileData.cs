// Stand-in for Microsoft.Phone.Shell.StandardTileData: the flip tile's front and back.
using System;

namespace Microsoft.Phone.Shell
{
    public class StandardTileData : ShellTileData
    {
        /// <summary>The badge; 0 removes it.</summary>
        public int? Count { get; set; }
        public Uri BackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }
}
