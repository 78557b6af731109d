/*
 * Lets the user tick phone-book contacts and adds their numbers to the allow list or the block
 * list, chosen by a list name in the navigation query string. OnNavigatedTo sets the matching view
 * model as DataContext and loads contacts when AppData has none. It then shows them, grouped by
 * first name, in a LongListSelector shared by all instances of the page. The checkbox and
 * select-all handlers keep CheckBoxCount, NumberListCountChanged and NumbersList in step, and the
 * Done button sends the deduplicated numbers to the view model and navigates back.
 */
using System;
using Microsoft.Phone.Controls;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.UI.ViewModels;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Collections.Generic;
using AppResources = Nokia.SpamFilter.UI.Resources.Resources;
using Nokia.SpamFilter.UI.Views.UserControls;
using Nokia.SpamFilter.UI.Views.Utils;
using Windows.Security.Credentials.UI;
using System.Windows.Media;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class PhoneBookPage : BasePhoneApplicationPage
    {
        ApplicationBarIconButton addButton;
        ApplicationBarMenuItem selectAllMenuItem;
        /// <summary>
        /// Set by SelectAllContact when a number is already in the other list. Nothing on this page
        /// resets it, and AddButtonClick reads it.
        /// </summary>
        private bool isSomeNumberInBlacklist = false;
        private string navigateListName = null;

        /// <summary>
        /// Holds SelectAll's name while a select-all is in effect, which makes
        /// CheckBoxContact_Checked ignore item checks. Any Unchecked event clears it.
        /// </summary>
        private string selectAll = null;
        /// <summary>
        /// Holds UnSelectAll's name only while UnSelectAllContact runs, so that
        /// CheckBoxContact_Unchecked leaves the counters alone.
        /// </summary>
        private string unselectAll = null;
        private string promptTitle = null;
        private string promptNotes = null;

        /// <summary>
        /// Returns the allow-list or block-list view model according to navigateListName. For any
        /// other name it returns whatever was last stored in viewmodel, which starts as null.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get
            {
                if (navigateListName == SpamFilterConstants.PhoneBookNumberstate.InAllowList.ToString())
                {
                    viewmodel = AllowListViewModel;
                }
                else if (navigateListName == SpamFilterConstants.PhoneBookNumberstate.InBlackList.ToString())
                {
                    viewmodel = BlackListViewModel;
                }
                return viewmodel;
            }
        }

        public PhoneBookAllowListViewModel AllowListViewModel
        {

            get
            {
                // While DataContext is null, each read builds a new view model. Once DataContext
                // holds the other view model type, the as cast yields null.
                return (this.DataContext ?? new PhoneBookAllowListViewModel()) as PhoneBookAllowListViewModel;
            }
        }

        public PhoneBookBlackListViewModel BlackListViewModel
        {

            get
            {
                return (this.DataContext ?? new PhoneBookBlackListViewModel()) as PhoneBookBlackListViewModel;
            }
        }
        

        /// <summary>
        /// Numbers collected by AddNumbers with duplicates removed. It is never cleared, so
        /// repeated Done clicks on the same instance keep the earlier entries.
        /// </summary>
        List<NumbersListINfo> numberlist = new List<NumbersListINfo>();
        ViewModelBase viewmodel = null;
        /// <summary>
        /// Static, so one selector is reused across page instances. It must be removed in
        /// OnNavigatingFrom because a UI element can have only one parent when the next instance
        /// inserts it.
        /// </summary>
        private static LongListSelector _longListSelector;
      
        public PhoneBookPage()
        {
            InitializeComponent();
            this.Loaded += PhoneBookPageLoaded;
        }
       
        void PhoneBookPageLoaded(object sender, RoutedEventArgs e)
        {
            BuildApplicationBar();
        }

        void GetContact()
        {

            // Groups the contacts by FirstName under the current UI culture and assigns them to
            // DataSource before the selector binds to it. A null list leaves the page without a
            // selector.
            var list = ViewModel.GetContact();
            if (list != null)
            {
                ViewModel.DataSource = PhoneBookListKeyGroup<ContactInfo>.CreateGroups(list, System.Threading.Thread.CurrentThread.CurrentUICulture, s => s.FirstName, true);
                AddLongListSelector();
            }

        }

        private void AddLongListSelector()
        {
            // Fixed properties are set only when the selector is first created. The item template
            // and source are reapplied every time because they come from this instance's resources
            // and view model.
            if (_longListSelector == null)
            {
                _longListSelector = new LongListSelector();
                _longListSelector.GroupHeaderTemplate = Resources["PhoneBookGroupHeaderTemplate"] as DataTemplate;
                _longListSelector.JumpListStyle = Resources["PhoneBookJumpListStyle"] as Style;
                _longListSelector.HideEmptyGroups = true;
                _longListSelector.LayoutMode = LongListSelectorLayoutMode.List;
                _longListSelector.IsGroupingEnabled = true;
                _longListSelector.Background = new SolidColorBrush(Colors.Transparent);
            }
            _longListSelector.ItemTemplate = Resources["PhoneBookTemplate"] as DataTemplate;
            _longListSelector.ItemsSource = ViewModel.DataSource;
            ContentPanel.Children.Insert(0, _longListSelector);
        }

        private void RemoveLongListSelector()
        {
            // Reverses AddLongListSelector, and clearing DataSource means GetContact regroups on
            // the next visit.
            ContentPanel.Children.Remove(_longListSelector);
            ViewModel.DataSource = null;
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.NavigationContext.QueryString.ContainsKey(SpamFilterConstants.PhoneBookQueryStringKey))
            {
                // A missing key leaves navigateListName unchanged, which is null on a new page.
                navigateListName = this.NavigationContext.QueryString[SpamFilterConstants.PhoneBookQueryStringKey];
            }
            // Fixes the view model instance. While DataContext is null, every ViewModel read
            // creates a new one, so this must come before GetContact.
            this.DataContext = ViewModel;
            if (AppData.PhoneBookContacts == null)
            {
                this.LoadContactsFromPhoneBook();
            }
            GetContact();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            RemoveLongListSelector();
        }

        private void CheckBoxContact_Unchecked(object sender, RoutedEventArgs e)
        {
           
            CheckBox checkBox = e.OriginalSource as CheckBox;
            // Any uncheck ends the select-all state, so later ticks are counted one by one again.
            selectAll = "";
            if (checkBox != null)
            {
                // Skipped while UnSelectAllContact runs, because that method resets CheckBoxCount,
                // NumberListCountChanged and NumbersList itself.
                if (unselectAll != SpamFilterConstants.PhoneBookNumberstate.UnSelectAll.ToString())
                {

                    //load selectall event has not done,But only uncheck a number in the first page;
                    //This is unean,Because if no data source exist,the state will not be changed.
                    //So if no data source,we do not enter this block.
                    int id = Convert.ToInt32(checkBox.Tag.ToString());
                    ViewModel.CheckBoxCount--;
                    RemoveFromNumberList(id);
                }
               
            }
            UpdateApplicationBar();
        }
   
        private void CheckBoxContact_Checked(object sender, RoutedEventArgs e)
        {
            
            CheckBox checkBox = e.OriginalSource as CheckBox;
            if (checkBox != null)
            {
                // A null Tag or an active select-all returns before anything changes, including
                // UpdateApplicationBar. In the select-all case, SelectAllContact has already
                // filled NumbersList.
                if (checkBox.Tag == null || selectAll == SpamFilterConstants.PhoneBookNumberstate.SelectAll.ToString())
                {
                    return;
                }
                // The Tag holds the contact's index into ViewModel.Source as text.
                int id = Convert.ToInt32(checkBox.Tag.ToString());
                var contactinfo=ViewModel.Source[id];
                List<string> numbersAlreadyInBOrAList = new List<string>();
                if (contactinfo == null)
                {
                    return;
                }
                ViewModel.CheckBoxCount++;
                int phonenumbercount = contactinfo.PhoneNumber.Count;

                for (int i = 0; i < phonenumbercount; i++)
                {
                    string phonenumber = contactinfo.PhoneNumber[i];
                    // NumberListCountChanged rises only for numbers not yet in NumbersList, so a
                    // number shared by two ticked contacts counts once toward the limit. The
                    // number is still added again.
                    if (ViewModel.IsNumberCanAdd(phonenumber))
                    {
                        if (!ViewModel.IsNumberInNumbersList(phonenumber))
                        {
                            ViewModel.NumberListCountChanged++;
                        }                      
                        AddNumberToNumberList(phonenumber, id.ToString());
                        // Over the limit the tick is undone. Setting IsChecked to false raises
                        // Unchecked, which decrements CheckBoxCount and removes this contact's
                        // entries again.
                        if(IsMoreThanMaxCount())
                        {
                            checkBox.IsChecked = false;
                            return;
                        }
                    }
                    else
                    {
                        // Numbers that cannot be added and are not in the other list are skipped
                        // without a message.
                        if (ViewModel.IsNumberInOtherList(phonenumber))
                        {
                            numbersAlreadyInBOrAList.Add(phonenumber);
                        }
                    }
                }
                // A contact with three numbers, one of them already in the other list, stays
                // ticked and gets a message naming that number. If all three are in the other
                // list, the contact is unticked. A contact with no numbers also unticks, since 0
                // equals 0.
                if (ContactAlreadyInBOrAList(phonenumbercount, numbersAlreadyInBOrAList))
                {
                    checkBox.IsChecked = false;
                }
            }
            UpdateApplicationBar();
        }

        private bool AddNumberToNumberList(string phonenumber, string contactId)
        {
            NumbersListINfo phonenumberinfo = new NumbersListINfo
             {
                 PhoneNumber = phonenumber,
                 Id = contactId
             };
            ViewModel.NumbersList.Add(phonenumberinfo);
            return true;
        }

        /// <summary>
        /// Runs the removal scan once for each of the contact's numbers. Each scan drops the
        /// NumbersList entries whose Id equals the contact's Id, lowering NumberListCountChanged
        /// when IsRemoveFromNumbersList returns false.
        /// </summary>
        private void RemoveFromNumberList(int id)
        {
            var contactinfo = ViewModel.Source[id];
            if (contactinfo == null)
            {
                return;
            }
            int phonenumbercount = contactinfo.PhoneNumber.Count;
            for (int i = 0; i < phonenumbercount; i++)
            {
                for (int j = 0; j < ViewModel.NumbersList.Count; j++)
                {
                    if (ViewModel.NumbersList[j].Id == contactinfo.Id)
                    {
                        if (!ViewModel.IsRemoveFromNumbersList(ViewModel.NumbersList[j].PhoneNumber, ViewModel.NumbersList[j].Id))
                        {
                            ViewModel.NumberListCountChanged--;                            
                        }
                        ViewModel.NumbersList.RemoveAt(j);
                    }
                }
            }
        }

        private void selectAllMenuItem_Click(object sender, EventArgs e)
        {
            // The menu text also serves as the state. Select all goes ahead only when
            // AllContactListCount plus the current list size fits within MaxListItem; otherwise
            // nothing changes before UpdateApplicationBar runs.
            if (selectAllMenuItem.Text == AppResources.AppBar_MenuItem_SelectAll)
            {
                if (ViewModel.AllContactListCount + ViewModel.GetlistAmount() <= ViewModel.MaxListItem)
                {
                    SelectAllContact(ViewModel.AllowListSelectAllList);
                    selectAllMenuItem.Text = AppResources.AppBar_MenuItem_UnselectAll;
                }

            }
            else if (selectAllMenuItem.Text == AppResources.AppBar_MenuItem_UnselectAll)
            {
                UnSelectAllContact();
                selectAllMenuItem.Text = AppResources.AppBar_MenuItem_SelectAll;
            }
            UpdateApplicationBar();
        }

        private void SelectAllContact(List<NumbersListINfo> AllowListSelectAllList)
        {
            // The flag is set before the items are ticked, so CheckBoxContact_Checked ignores
            // those checks while this method builds NumbersList in one pass.
            selectAll = SpamFilterConstants.PhoneBookNumberstate.SelectAll.ToString();
            SelectAllCheckBox(true);
            // The pending count is taken as AllContactListCount, not counted from the numbers
            // added below.
            ViewModel.NumberListCountChanged = ViewModel.AllContactListCount;
            ViewModel.NumbersList = new List<NumbersListINfo>();
            for (int i = 0; i < (AllowListSelectAllList.Count); i++)
            {
                string phonenumber = AllowListSelectAllList[i].PhoneNumber.ToString();
                string contactId = AllowListSelectAllList[i].Id.ToString();
                if (ViewModel.IsNumberCanAdd(phonenumber))
                {
                    AddNumberToNumberList(phonenumber, contactId);
                }
                else if (ViewModel.IsNumberInOtherList(phonenumber))
                {
                     isSomeNumberInBlacklist = true;
                }
            }
        }

        public void SelectAllCheckBox(bool isSelectAll)
        {
            // Recounts from zero. Ticking sets CheckBoxCount to the number of elements across all
            // groups, while clearing or a null DataSource leaves it at 0.
            ViewModel.CheckBoxCount = 0;
            if (ViewModel.DataSource != null)
            {
                foreach (var group in ViewModel.DataSource)
                {
                    foreach (var element in group)
                    {
                        if (isSelectAll)
                        {
                            element.IsChecked = true;
                            ViewModel.CheckBoxCount++;
                        }
                        else
                        {
                            element.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void UnSelectAllContact()
        {
            // The flag surrounds SelectAllCheckBox(false), so any Unchecked handler that runs
            // meanwhile skips per-contact removal. The flag is cleared again at the end.
            unselectAll = SpamFilterConstants.PhoneBookNumberstate.UnSelectAll.ToString();
            SelectAllCheckBox(false);
            ViewModel.NumberListCountChanged = 0;
            ViewModel.NumbersList = new List<NumbersListINfo>();
            unselectAll = "";
        }

        private void BuildApplicationBar()
        {

            // DoneButton comes from the base page and stays disabled until UpdateApplicationBar
            // sees a ticked contact.
            addButton = this.DoneButton;
            addButton.Click += AddButtonClick;
            addButton.IsEnabled = false;
            this.ApplicationBar.Buttons.Add(addButton);

            // Select all is offered only for the allow list, and UpdateApplicationBar touches
            // selectAllMenuItem under the same condition. The item is disabled when
            // AllowListSelectAllList is null or empty.
            if (navigateListName == SpamFilterConstants.PhoneBookNumberstate.InAllowList.ToString())
            {
                selectAllMenuItem = new ApplicationBarMenuItem();
                selectAllMenuItem.Click += selectAllMenuItem_Click;
                selectAllMenuItem.Text = AppResources.AppBar_MenuItem_SelectAll;
                this.ApplicationBar.MenuItems.Add(selectAllMenuItem);
                if (ViewModel.AllowListSelectAllList == null || ViewModel.AllowListSelectAllList.Count == 0)
                {
                    selectAllMenuItem.IsEnabled = false;
                }
            }

        }

        private void AddButtonClick(object sender, EventArgs e)
        {
            //if checkbox number is 0,addButton.IsEnabled=false,this click will not happened.No need to judge null.
            if (ViewModel.CheckBoxCount == ViewModel.Source.Count && isSomeNumberInBlacklist)
            {
                // When every contact is ticked after a select-all found a number in the other
                // list, IsContactNumberInBlacklist decides whether to show the already-in-list
                // message and add nothing.
                if (ViewModel.IsContactNumberInBlacklist)
                {
                    ContactAlreadyInBOrAListMessageBox();
                    return;
                }
            }
            AddNumbers();
        }

        private void UpdateApplicationBar()
        {
            if (navigateListName == SpamFilterConstants.PhoneBookNumberstate.InAllowList.ToString())
            {
                // Fewer ticks than contacts in Source offers select all; otherwise the item offers
                // unselect all.
                if (ViewModel.CheckBoxCount < ViewModel.Source.Count)
                {
                    selectAllMenuItem.Text = AppResources.AppBar_MenuItem_SelectAll;
                }
                else
                {
                    selectAllMenuItem.Text = AppResources.AppBar_MenuItem_UnselectAll;
                }
            }
            if (ViewModel.CheckBoxCount > 0)
            {
                addButton.IsEnabled = true;
            }
            else
            {
                addButton.IsEnabled = false;
            }
        }

        private void AddNumbers()
        {
            // Copies NumbersList into numberlist, keeping the first entry for each number. For
            // example, (123, 0), (123, 4), (456, 4) becomes (123, 0), (456, 4), which is then
            // passed to AddNumbersToList.
            if (ViewModel.NumbersList == null) return;
            for (int i = 0; i < ViewModel.NumbersList.Count; i++)
            {
                string number = ViewModel.NumbersList[i].PhoneNumber;
                string id = ViewModel.NumbersList[i].Id;
                if (!IsInNumberList(number))
                {
                    NumbersListINfo phonenumberinfo = new NumbersListINfo
                    {
                        PhoneNumber = number,
                        Id = id
                    };
                    numberlist.Add(phonenumberinfo);
                }
            }
            ViewModel.AddNumbersToList(numberlist);
            // Going back is queued on the dispatcher, so it runs after the current click handler
            // returns.
            GoBackToAllowlist();
        }

        private bool IsInNumberList(string number)
        {
            for (int i = 0; i < numberlist.Count; i++)
            {
                if (numberlist[i].PhoneNumber == number)
                {
                    return true;
                }
            }
            return false;
        }

        private void GoBackToAllowlist()
        {
            Dispatcher.BeginInvoke(() =>
                {
                    NavigationService.GoBack();
                });
        }

        private bool IsMoreThanMaxCount()
        {
            // The limit here is a fixed 1000, while select all checks MaxListItem. With 995
            // numbers already listed and 6 pending, the total of 1001 shows the message and
            // returns true.
            if ((ViewModel.NumberListCountChanged + ViewModel.GetlistAmount()) > 1000)
            {               
                BOrAListAddedOneMoreThanMaxMessageBox();
                return true;
            }
            return false;
        }

        private bool ContactAlreadyInBOrAList(int phonenumbercount, List<string> AlreadyInBOrAList)
        {
            int phonenumberinBOrAList = AlreadyInBOrAList.Count;

            if (phonenumbercount == phonenumberinBOrAList)
            {
                ContactAlreadyInBOrAListMessageBox();
                return true;
            }
            else if ((phonenumbercount > phonenumberinBOrAList) && (phonenumberinBOrAList != 0))
            {
                ShowNumbersAlreadyInBOrAlistMessageBox(AlreadyInBOrAList);
            }
            return false;
        }

        private void ShowNumbersAlreadyInBOrAlistMessageBox(List<string> numbersAlreadyInBOrAList)
        {
            // Joins the numbers with ", ", so 111 and 222 give "111, 222". One number picks the
            // singular message and more pick the plural one, each inserted through string.Format.
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (var number in numbersAlreadyInBOrAList)
            {
                if (count < (numbersAlreadyInBOrAList.Count - 1))
                {
                    sb.Append(number.ToString() + ", ");
                }
                else
                {
                    sb.Append(number.ToString());
                }
                count++;
            }
            if (numbersAlreadyInBOrAList.Count == 1)
            {
                ContactOneNumberInBOrAListMessageBox(sb);
            }
            else
            {
                ContactSomeNumberInBOrAListMessageBox(sb);
            }
        }

        private void ContactAlreadyInBOrAListMessageBox()
        {
            // Titles and notes come from the current view model, and promptTitle and promptNotes
            // keep only the text of the last prompt.
            promptTitle = ViewModel.ContactAlreadyInBOrAListTitle();
            promptNotes = ViewModel.ContactAlreadyInBOrAListNotes();
            MessageBox(promptTitle, promptNotes);
        }

        private void BOrAListAddedOneMoreThanMaxMessageBox()
        {
            promptTitle = ViewModel.BOrAListAddedOneMoreThanMaxTitle();
            promptNotes = ViewModel.BOrAListAddedOneMoreThanMaxNotes();
            MessageBox(promptTitle, promptNotes);
        }

        private void ContactOneNumberInBOrAListMessageBox(StringBuilder sb)
        {
            promptTitle = ViewModel.ContactOneNumberInBOrAListTitle();
            promptNotes = string.Format(ViewModel.ContactOneNumberInBOrAListNotes(), sb.ToString());
            MessageBox(promptTitle, promptNotes);
        }

        private void ContactSomeNumberInBOrAListMessageBox(StringBuilder sb)
        {
            promptTitle = ViewModel.ContactSomeNumberInBOrAListTitle();
            promptNotes = string.Format(ViewModel.ContactSomeNumberInBOrAListNotes(), sb.ToString());
            MessageBox(promptTitle, promptNotes);
        }

        private void MessageBox(string Title, string Notes)
        {
            MessageBoxPrompt.Show(this, Title, Notes, MessageBoxButton.OK, null, null);
        }

        private void AllowListAddedAllMessageBox(string title, string notes)
        {
            // Passes AddNumbers as the first callback of an OK/Cancel prompt.
            MessageBoxPrompt.Show(this, title, notes, MessageBoxButton.OKCancel, AddNumbers, null);
        }
    }
}
