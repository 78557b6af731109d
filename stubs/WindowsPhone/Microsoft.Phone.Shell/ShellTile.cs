// Stand-in for Microsoft.Phone.Shell.ShellTile: the app's tiles on the start screen, kept in the phone
// folder's tiles.txt, one tile a line: navigation uri<TAB>title<TAB>count<TAB>background image<TAB>
// back title<TAB>back content<TAB>back background image ("" or "/" is the primary tile; line breaks as \n).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    public sealed class ShellTile
    {
        private const string FileName = "tiles.txt";
        private readonly string[] _fields = new string[7];

        private ShellTile(string uri)
        {
            for (int i = 0; i < _fields.Length; i++) _fields[i] = string.Empty;
            _fields[0] = uri;
        }

        public Uri NavigationUri { get { return new Uri(IsPrimary ? "/" : _fields[0], UriKind.RelativeOrAbsolute); } }

        private bool IsPrimary { get { return _fields[0] == string.Empty || _fields[0] == "/"; } }

        /// <summary>The primary tile always comes first, then the secondary tiles in the order they were pinned.</summary>
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get
            {
                var tiles = Read();
                return new[] { tiles.FirstOrDefault(t => t.IsPrimary) ?? new ShellTile(string.Empty) }
                    .Concat(tiles.Where(t => !t.IsPrimary)).ToList();
            }
        }

        /// <summary>Pins a secondary tile; throws for a uri that already has one, as the phone does.</summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            var tiles = ActiveTiles.ToList();
            if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("A tile with this navigation URI already exists.");
            // On the phone, pinning a secondary tile leaves the app for the start screen. Here
            // Create returns to the caller and the app keeps running.
            var tile = new ShellTile(navigationUri.OriginalString);
            tile.Apply(initialData);
            tiles.Add(tile);
            Write(tiles);
            Device.Report("tile: created " + tile.Describe());
        }

        public void Update(ShellTileData data)
        {
            Apply(data);
            var tiles = ActiveTiles.ToList();
            int i = tiles.FindIndex(t => t._fields[0] == _fields[0] || (IsPrimary && t.IsPrimary));
            if (i < 0) throw new InvalidOperationException("The tile is no longer pinned.");
            tiles[i] = this;
            Write(tiles);
            Device.Report("tile: updated " + Describe());
        }

        /// <summary>The primary tile cannot be deleted by the app.</summary>
        public void Delete()
        {
            if (IsPrimary) throw new InvalidOperationException("The primary tile cannot be deleted.");
            var tiles = ActiveTiles.ToList();
            if (tiles.RemoveAll(t => t._fields[0] == _fields[0]) == 0) throw new InvalidOperationException("The tile is no longer pinned.");
            Write(tiles);
            Device.Report("tile: deleted " + _fields[0]);
        }

        private void Apply(ShellTileData data)
        {
            Set(1, data.Title);
            var standard = data as StandardTileData;
            if (standard == null) return;
            if (standard.Count.HasValue) _fields[2] = standard.Count.Value > 0 ? standard.Count.Value.ToString() : string.Empty;
            if (standard.BackgroundImage != null) _fields[3] = standard.BackgroundImage.OriginalString;
            Set(4, standard.BackTitle);
            Set(5, standard.BackContent);
            if (standard.BackBackgroundImage != null) _fields[6] = standard.BackBackgroundImage.OriginalString;
        }

        private void Set(int field, string value)
        {
            if (value != null) _fields[field] = value.Replace("\r\n", "\n").Replace("\n", "\\n").Replace("\t", " ");
        }

        private string Describe()
        {
            return NavigationUri.OriginalString + " \"" + _fields[1] + "\""
                + (_fields[2].Length > 0 ? " count " + _fields[2] : string.Empty)
                + (_fields[5].Length > 0 ? " back \"" + _fields[5] + "\"" : string.Empty);
        }

        private static List<ShellTile> Read()
        {
            var tiles = new List<ShellTile>();
            foreach (var line in Device.ReadLines(FileName))
            {
                if (line.Trim().Length == 0) continue;
                var fields = line.Split('\t');
                var tile = new ShellTile(fields[0].Trim());
                for (int i = 1; i < fields.Length && i < tile._fields.Length; i++) tile._fields[i] = fields[i];
                tiles.Add(tile);
            }
            return tiles;
        }

        private static void Write(IEnumerable<ShellTile> tiles)
        {
            File.WriteAllLines(Device.PathOf(FileName), tiles.Select(t => string.Join("\t", t._fields)));
        }
    }
}
