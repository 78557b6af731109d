/*
 * Adapts the shared phone-book picker view model to the blacklist: it reports the blacklist size,
 * checks a candidate number against the allowlist, and stores picked numbers as blacklist entries.
 * While building the batch it also collects each picked number that IsNumberInWhitelist reports,
 * so that number ends up blocked and no longer whitelisted. The order is fixed: write the
 * blacklist, publish the picked numbers to BlacklistViewModel and notify over RPC, then remove the
 * collected whitelist entries and send a second notification for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.SpamFilter.DataAccess;

namespace Nokia.SpamFilter.UI.ViewModels
{
    public class PhoneBookBlackListViewModel : ViewModelBase
    {
        public PhoneBookBlackListViewModel()
            : base()
        {
        }

        public override int GetlistAmount()
        {
            return AppData.GetBlacklistAmount();
        }

        public override bool IsNumberInOtherList(string number)
        {
            // A null allowlist counts as empty, so no conflict is reported; matching goes through
            // IsSameNumber, not string equality.
            if (AllowlistItems == null) { return false; }
            return AllowlistItems.Any(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
        }

        public override void AddNumbersToList(List<NumbersListINfo> numbers)
        {
            // Null or empty input leaves storage untouched and sends no notification.
            if (numbers != null && numbers.Count > 0)
            {
                List<BlacklistItem> blackListItems = new List<BlacklistItem>();
                List<WhitelistItem> whitelistItems = new List<WhitelistItem>();
                for (int i = 0; i < numbers.Count; i++)
                {
                    blackListItems.Add(new BlacklistItem() { PhoneNumber = PhoneNumbersUtils.RemovePhoneNumberSymbol(numbers[i].PhoneNumber) });
                    // The whitelist check uses the number as picked, while both new items store it
                    // with symbols removed; a picked number already in the whitelist yields one
                    // blacklist item and one whitelist item holding the same stripped value.
                    if (IsNumberInWhitelist(numbers[i].PhoneNumber)) 
                    { 
                        whitelistItems.Add(new WhitelistItem() { PhoneNumber = PhoneNumbersUtils.RemovePhoneNumberSymbol(numbers[i].PhoneNumber) }); 
                    }
                }
                if (blackListItems.Count > 0)
                {
                    //Add blacklist
                    AppData.StorageAccessor.AddBlacklist(blackListItems);
                    List<string> addedNumbers = new List<string>();
                    // Published numbers keep their original symbols; the RPC payload below strips
                    // them for sending.
                    for (int i = 0; i < numbers.Count; i++)
                    {
                        addedNumbers.Add(numbers[i].PhoneNumber);
                    }
                    BlacklistViewModel.AddedBlacklistPhoneNumbers = addedNumbers;

                    //RPC notify
                    AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, true, AppData.BuildPhoneNumberString(PhoneNumbersUtils.RemovePhoneNumbersSymbol(addedNumbers)));

                    //Remove whitelist
                    if (whitelistItems.Count() > 0)
                    {
                        // The removal payload runs each already-stripped number through
                        // NormalizePhoneNumber, then strips symbols again and joins the result
                        // with BuildPhoneNumberString.
                        List<string> removeList = new List<string>();
                        foreach (WhitelistItem item in whitelistItems)
                        {
                            removeList.Add(AppData.NormalizePhoneNumber(item.PhoneNumber));
                        }

                        // Runs only after the blacklist add and its notification, so the add
                        // message (flags true, true) is sent before the removal message (flags
                        // false, false).
                        AppData.StorageAccessor.RemoveWhitelist(whitelistItems);

                        //RPC notify
                        AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, false, AppData.BuildPhoneNumberString(PhoneNumbersUtils.RemovePhoneNumbersSymbol(removeList)));
                    }
                }
            }
        }

        public override string ContactAlreadyInBOrAListTitle()
        {
            // Every message hook here returns the same key string, whichever dialog requests it.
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
