using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using PhoneStandIn;
using Xunit;

namespace SpamFilter.Tests
{
    public class BoundItem : INotifyPropertyChanged
    {
        private string _name;
        private bool _selected;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Name { get { return _name; } set { _name = value; Changed("Name"); } }
        public bool Selected { get { return _selected; } set { _selected = value; Changed("Selected"); } }
        private void Changed(string p) { var h = PropertyChanged; if (h != null) h(this, new PropertyChangedEventArgs(p)); }
    }

    public class UpperConverter : IValueConverter
    {
        public object Convert(object value, System.Type t, object parameter, CultureInfo c) { return ((string)value).ToUpper() + parameter; }
        public object ConvertBack(object value, System.Type t, object parameter, CultureInfo c) { return value; }
    }

    public class TapRoot : UserControl
    {
        public readonly System.Collections.Generic.List<object> Tapped = new System.Collections.Generic.List<object>();
        private void ItemTap(object sender, System.Windows.Input.GestureEventArgs e) { Tapped.Add(((FrameworkElement)sender).DataContext); }
        private void MenuClick(object sender, RoutedEventArgs e) { Tapped.Add(((FrameworkElement)sender).DataContext); }
    }

    public class FrameOnlyApp : Application
    {
        public PhoneApplicationFrame RootFrame { get; } = new PhoneApplicationFrame();
        public FrameOnlyApp() { RootFrame.NavigationFailed += (s, e) => e.Handled = true; }
    }

    public class XamlLoaderTests
    {
        private const string Ns = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'";

        private static T Load<T>(T root, string inner) where T : FrameworkElement
        {
            XamlLoader.Load(root, "<UserControl " + Ns + " xmlns:t='clr-namespace:SpamFilter.Tests'>" + inner + "</UserControl>", "Test.xaml");
            return root;
        }

        [Fact]
        public void BuildsTheTreeWithConvertedValuesNamesAttachedPropertiesAndResources()
        {
            var root = Load(new UserControl(), @"
                <UserControl.Resources><SolidColorBrush x:Key='Back' Color='#FF102030'/></UserControl.Resources>
                <Grid x:Name='LayoutRoot' Background='{StaticResource Back}'>
                  <Grid.RowDefinitions><RowDefinition Height='Auto'/><RowDefinition Height='2*'/></Grid.RowDefinitions>
                  <TextBlock x:Name='Title' Grid.Row='1' Margin='12,17,0,28' Visibility='Collapsed' Style='{StaticResource PhoneTextNormalStyle}'>Hello</TextBlock>
                  <Button Name='Ok' Padding='5'>ok</Button>
                </Grid>");
            var grid = (Grid)root.FindName("LayoutRoot");
            var title = (TextBlock)root.FindName("Title");
            Assert.Same(grid, root.Content);
            Assert.Equal("#FF102030", ((SolidColorBrush)grid.Background).Color.ToString());
            Assert.True(grid.RowDefinitions[0].Height.IsAuto);
            Assert.Equal(2, grid.RowDefinitions[1].Height.Value);
            Assert.Equal(1, Grid.GetRow(title));
            Assert.Equal(new Thickness(12, 17, 0, 28), title.Margin);
            Assert.Equal(Visibility.Collapsed, title.Visibility);
            Assert.Equal("Hello", title.Text);
            Assert.Equal(20.0, title.FontSize);
            Assert.Equal("ok", ((Button)root.FindName("Ok")).Content);
            Assert.Same(grid, title.Parent);
            Assert.Equal(new Thickness(5), ((Button)root.FindName("Ok")).Padding);
            // the theme answers through an element's own dictionary, as on the phone
            Assert.Equal("#FF000000", root.Resources["PhoneBackgroundColor"].ToString());
        }

        [Fact]
        public void UnknownResourceKeysAndMembersFailNamingTheFile()
        {
            var e = Assert.Throws<XamlParseException>(() => Load(new UserControl(), "<TextBlock Style='{StaticResource Missing}'/>"));
            Assert.Contains("Missing", e.Message);
            Assert.Contains("Test.xaml", e.Message);
            Assert.Throws<XamlParseException>(() => Load(new UserControl(), "<TextBlock Colour='Red'/>"));
            Assert.Throws<XamlParseException>(() => Load(new TapRoot(), "<TextBlock Tap='NoSuchHandler'/>"));
        }

        [Fact]
        public void BindingsFollowTheInheritedDataContextChangesAndTwoWayWrites()
        {
            var item = new BoundItem { Name = "ann" };
            var root = Load(new UserControl(), @"
                <UserControl.Resources><t:UpperConverter x:Key='Up'/></UserControl.Resources>
                <StackPanel>
                  <TextBlock x:Name='Plain' Text='{Binding Name}'/>
                  <TextBlock x:Name='Converted' Text='{Binding Name, Converter={StaticResource Up}, ConverterParameter=!}'/>
                  <CheckBox x:Name='Check' IsChecked='{Binding Selected, Mode=TwoWay}'/>
                  <CheckBox x:Name='Later' IsChecked='{Binding Selected, Mode=TwoWay, UpdateSourceTrigger=Explicit}'/>
                </StackPanel>");
            root.DataContext = item;
            var plain = (TextBlock)root.FindName("Plain");
            Assert.Equal("ann", plain.Text);
            Assert.Equal("ANN!", ((TextBlock)root.FindName("Converted")).Text);
            item.Name = "bob";
            Assert.Equal("bob", plain.Text);

            var check = (CheckBox)root.FindName("Check");
            check.IsChecked = true;
            Assert.True(item.Selected);
            var later = (CheckBox)root.FindName("Later");
            Assert.True(later.IsChecked);
            later.IsChecked = false;
            Assert.True(item.Selected);
            later.GetBindingExpression(DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckBox), null)).UpdateSource();
            Assert.False(item.Selected);
            Assert.False(check.IsChecked);
        }

        [Fact]
        public void ItemTemplatesAreRealisedPerItemWithTheItemAsDataContextAndTheRootsHandlers()
        {
            var items = new ObservableCollection<BoundItem> { new BoundItem { Name = "a" }, new BoundItem { Name = "b" } };
            var root = Load(new TapRoot(), @"
                <UserControl.Resources>
                  <DataTemplate x:Key='Row'><StackPanel Tap='ItemTap'><TextBlock Text='{Binding Name}'/></StackPanel></DataTemplate>
                </UserControl.Resources>
                <ItemsControl x:Name='List' ItemTemplate='{StaticResource Row}'/>");
            var list = (ItemsControl)root.FindName("List");
            list.ItemsSource = items;
            Assert.Equal(2, VisualTreeHelper.GetChildrenCount(list));
            var first = (ContentPresenter)VisualTreeHelper.GetChild(list, 0);
            var text = (TextBlock)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(first, 0), 0);
            Assert.Equal("a", text.Text);

            items.Add(new BoundItem { Name = "c" });
            Assert.Equal(3, VisualTreeHelper.GetChildrenCount(list));
            var panel = (StackPanel)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(list, 2), 0);
            Phone.Launch(typeof(FrameOnlyApp), "/Views/None.xaml");   // a running phone to tap on; the page is missing
            Assert.Contains("None.xaml", Phone.Exceptions.Single().Message);
            Phone.Tap(panel.Children[0]);
            Assert.Same(items[2], root.Tapped.Single());
        }

        [Fact]
        public void TogglesRaiseCheckedAndUncheckedOnlyOnChange()
        {
            var box = new CheckBox();
            int checkedCount = 0, uncheckedCount = 0;
            box.Checked += (s, e) => { checkedCount++; Assert.Same(box, e.OriginalSource); };
            box.Unchecked += (s, e) => uncheckedCount++;
            box.IsChecked = true;
            box.IsChecked = true;
            box.IsChecked = false;
            Assert.Equal(1, checkedCount);
            Assert.Equal(1, uncheckedCount);
        }
    
        [Fact]
        public void HoldingAnOwnerOpensItsContextMenuUnlessTheHoldHookHandlesIt()
        {
            var root = Load(new TapRoot(), @"
                <HyperlinkButton x:Name='Link' xmlns:toolkit='clr-namespace:Microsoft.Phone.Controls;assembly=Microsoft.Phone.Controls.Toolkit'>
                  <toolkit:ContextMenuService.ContextMenu>
                    <toolkit:ContextMenu><toolkit:MenuItem Header='delete' Click='MenuClick'/></toolkit:ContextMenu>
                  </toolkit:ContextMenuService.ContextMenu>
                </HyperlinkButton>");
            var link = (HyperlinkButton)root.FindName("Link");
            link.DataContext = "row";
            var menu = ContextMenuService.GetContextMenu(link);
            Phone.Launch(typeof(FrameOnlyApp), "/Views/None.xaml");

            ContextMenu.OwnerHoldHandler = (s, e) => e.Handled = true;
            Phone.Hold(link);
            Assert.False(menu.IsOpen);

            ContextMenu.OwnerHoldHandler = null;
            Phone.Hold(link);
            Assert.True(menu.IsOpen);
            Assert.Contains(Phone.OpenPopups, p => p.Child == menu);
            Phone.Click(menu.Items[0]);
            Assert.False(menu.IsOpen);
            Assert.Equal("row", root.Tapped.Single());
        }
    }
}
