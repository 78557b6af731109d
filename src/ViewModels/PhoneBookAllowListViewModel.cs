/*
 * Adapts the shared phone-book picker view model to the allowlist: it reports the allowlist's
 * current size, checks a candidate number against the blacklist, and stores picked contact numbers
 * as allowlist entries. Adding a batch writes to storage first, then publishes the picked numbers
 * to AllowedListViewModel, then sends one RPC notification built from the symbol-stripped numbers.
 */
using System.Collections.Generic;
using System.Linq;
using Nokia.SpamFilter.DataAccess;

namespace Nokia.SpamFilter.UI.ViewModels
{
    public class PhoneBookAllowListViewModel : ViewModelBase
    {
        public PhoneBookAllowListViewModel()
            : base()
        {
        }

        public override int GetlistAmount()
        {
            return AppData.GetAllowlistAmount();
        }

        public override bool IsNumberInOtherList(string number)
        {
            // A null blacklist counts as empty, so no conflict is reported; matching goes through
            // IsSameNumber rather than plain string equality.
            if (BlacklistItems == null) { return false; }
            return BlacklistItems.Any(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
        }

        public override void AddNumbersToList(List<NumbersListINfo> numbers)
        {
            // Null or empty input does nothing: no storage write, no published list and no
            // notification.
            if (numbers != null && numbers.Count > 0)
            {
                List<AllowListItem> allowListItems = new List<AllowListItem>();
                for (int i = 0; i < numbers.Count; i++)
                {
                    // Stored entries hold each number with its symbols removed by
                    // RemovePhoneNumberSymbol.
                    allowListItems.Add(new AllowListItem() { PhoneNumber = PhoneNumbersUtils.RemovePhoneNumberSymbol(numbers[i].PhoneNumber) });
                }
                if (allowListItems.Count > 0)
                {
                    //Add allowlist
                    AppData.StorageAccessor.AddAllowlist(allowListItems);
                    // The published list keeps the numbers as picked, with symbols and in input
                    // order; only the RPC payload strips the symbols again before
                    // BuildPhoneNumberString joins them.
                    List<string> addedNumbers = new List<string>();
                    for (int i = 0; i < numbers.Count; i++)
                    {
                        addedNumbers.Add(numbers[i].PhoneNumber);
                    }
                    AllowedListViewModel.AddedAllowedlistPhoneNumbers = addedNumbers;

                    //RPC notify
                    AppData.RpcClient.NotifyAllowlistChanged(true, AppData.BuildPhoneNumberString(PhoneNumbersUtils.RemovePhoneNumbersSymbol(addedNumbers)));
                }
            }
        }

        public override string ContactAlreadyInBOrAListTitle()
        {
            // Each message hook in this class returns the same key string, whichever dialog asks
            // for it.
            return "Allowlist_Removed";
        }

        public override string ContactAlreadyInBOrAListNotes()
        {
            return "Allowlist_Removed";
        }

        public override string ContactOneNumberInBOrAListTitle()
        {
            return "Allowlist_Removed";
        }

        public override string ContactOneNumberInBOrAListNotes()
        {
            return "Allowlist_Removed";
        }

        public override string ContactSomeNumberInBOrAListTitle()
        {
            return "Allowlist_Removed";
        }

        public override string ContactSomeNumberInBOrAListNotes()
        {
            return "Allowlist_Removed";
        }

        public override string BOrAListAddedOneMoreThanMaxTitle()
        {
            return "Allowlist_Removed";
        }

        public override string BOrAListAddedOneMoreThanMaxNotes()
        {
            return "Allowlist_Removed";
        }
    }
}
