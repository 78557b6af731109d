using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Phone.Globalization;
 

namespace Nokia.SpamFilter.UI.Models
{
    /// <summary>
    /// One jump-list group: the group key plus the items whose key falls under it.
    /// </summary>
    public class PhoneBookListKeyGroup<T> : List<T>
    {
        /// <summary>
        /// Delegate used to get the key for a specific item
        /// </summary>
        public delegate string GetKeyDelegate(T item);

        /// <summary>
        /// The Key of this group.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="key">The key for this group.</param>
        public PhoneBookListKeyGroup(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Create a list of PhoneBookListKeyGroup with keys set by a SortedLocaleGrouping.
        /// </summary>
        /// <param name="slg">The grouping that provides the group keys.</param>
        /// <returns>Items source for LongListSelector</returns>
        private static List<PhoneBookListKeyGroup<T>> CreateGroups(SortedLocaleGrouping slg)
        {
            List<PhoneBookListKeyGroup<T>> groups = new List<PhoneBookListKeyGroup<T>>();

            // One group per display name, in the grouping's order, so empty letters still appear
            // as groups.
            foreach (string key in slg.GroupDisplayNames)
            {
                groups.Add(new PhoneBookListKeyGroup<T>(key));
            }

            return groups;
        }

        /// <summary>
        /// Create a list of PhoneBookListKeyGroup with keys set by a SortedLocaleGrouping, each group have the same item type.
        /// Items are added into the right group by matching value with group key.
        /// </summary>
        /// <param name="items">Items that need to grouping.</param>
        /// <param name="ci">The CultureInfo used to create native language group.</param>
        /// <param name="getKey">A delegate to get the key from an item.</param>
        /// <param name="sort">Will the eventual results be sorted?</param>
        /// <returns>Items source for LongListSelector</returns>
        public static List<PhoneBookListKeyGroup<T>> CreateGroups(IEnumerable<T> items, CultureInfo ci, GetKeyDelegate getKey, bool sort)
        {
            // Group letters and their order come from the culture, not from the items.
            SortedLocaleGrouping slg = new SortedLocaleGrouping(ci);
            List<PhoneBookListKeyGroup<T>> groups = CreateGroups(slg);

            foreach (T item in items)
            {
                int index = 0;
                // The item's key string chooses its group by its first character as the locale
                // sees it.
                index = slg.GetGroupIndex(getKey(item));
                // Items whose index is out of range are dropped silently and appear in no group.
                if ((index >= 0) && (index < groups.Count))
                {
                    groups[index].Add(item);
                }
            }

            if (sort)
            {
                foreach (PhoneBookListKeyGroup<T> group in groups)
                {
                    // Sorting uses the culture's comparison rules, so accented names sort as that
                    // locale expects; a key delegate that returns null reaches this comparison
                    // too.
                    group.Sort((c0, c1) => { return ci.CompareInfo.Compare(getKey(c0), getKey(c1)); });
                }
            }

            return groups;
        }
    }
}
