// Stand-in for Microsoft.Phone.Globalization.SortedLocaleGrouping: the jump-list groups of a culture:
// "#" for digits and symbols, the letters a-z, and the globe group for letters of other scripts.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Phone.Globalization
{
    public class SortedLocaleGrouping
    {
        private const string Globe = "\U0001F310";
        private readonly CultureInfo _culture;
        private readonly List<string> _groups;

        public SortedLocaleGrouping(CultureInfo culture)
        {
            _culture = culture;
            _groups = new List<string> { "#" };
            for (char c = 'a'; c <= 'z'; c++) _groups.Add(c.ToString());
            _groups.Add(Globe);
        }

        public IEnumerable<string> GroupDisplayNames { get { return _groups; } }

        /// <summary>The group of the name's first character, compared as the culture does (case and accents ignored).</summary>
        public int GetGroupIndex(string name)
        {
            if (string.IsNullOrEmpty(name) || !char.IsLetter(name, 0)) return 0;
            string first = char.IsSurrogate(name, 0) ? name.Substring(0, 2) : name.Substring(0, 1);
            int index = _groups.FindIndex(1, 26, g => _culture.CompareInfo.Compare(first, g,
                CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0);
            return index > 0 ? index : _groups.Count - 1;
        }
    }
}
