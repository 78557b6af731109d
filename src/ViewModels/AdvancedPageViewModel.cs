/*
 * Exposes three Visibility values that a page binds to in order to show or hide controls for
 * automatic keyword updates, manual keyword updates and the live tile. The parameterless
 * constructor derives each value from a SpamFilterFeatureManager feature check, and the other
 * constructor takes them as given. Property setters raise PropertyChanged so bindings refresh. The
 * constructors write the backing fields directly, so no notification fires while the object is
 * being built.
 */
namespace Nokia.SpamFilter.UI.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    public class AdvancedPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Read once from AppData in the parameterless constructor; the three-argument constructor
        /// leaves it at false.
        /// </summary>
        private bool IsChinaVariant;

        private System.Windows.Visibility autoKeywordUpdatedV;
        private System.Windows.Visibility manuallyKeywordUpdatedV;
        private System.Windows.Visibility livetileV;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local first, so a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Initializes a new instance of the AdvancedPageViewModel class.
        /// </summary>
        public AdvancedPageViewModel()
        {
            IsChinaVariant = AppData.IsChinaVariant();

            // Each feature maps to one visibility: Visible when supported, Collapsed otherwise, so
            // the control for an unsupported feature takes no layout space.
            SetAutoKeywordUpdateVisibility();
            SetManualKeywordUpdateAndLiveTileVisibility();
        }

        private void SetAutoKeywordUpdateVisibility()
        {
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.AutoKeywordSmsUpdate))
            {
                autoKeywordUpdatedV = System.Windows.Visibility.Visible;
            }
            else
            {
                autoKeywordUpdatedV = System.Windows.Visibility.Collapsed;
            }
        }

        private void SetManualKeywordUpdateAndLiveTileVisibility()
        {
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.ManualUpdateByKeyword))
            {
                manuallyKeywordUpdatedV = System.Windows.Visibility.Visible ;
            }
            else
            {
                manuallyKeywordUpdatedV = System.Windows.Visibility.Collapsed;
            }

            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.LiveTile))
            {
                livetileV = System.Windows.Visibility.Visible;
            }
            else
            {
                livetileV = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Skips the feature queries entirely; note the argument order puts the manual value before
        /// the auto value, unlike the field order.
        /// </summary>
        public AdvancedPageViewModel(System.Windows.Visibility manuallyKeywordUpdatedVisibility, System.Windows.Visibility autoKeywordUpdatedVisibility,System.Windows.Visibility livetileVisibility)
        {
            this.manuallyKeywordUpdatedV = manuallyKeywordUpdatedVisibility;
            this.autoKeywordUpdatedV = autoKeywordUpdatedVisibility;
            this.livetileV = livetileVisibility;
        }


        public System.Windows.Visibility AutoKeywordUpdatedV
        {
            get
            {
                return autoKeywordUpdatedV;
            }

            set
            {
                autoKeywordUpdatedV = value;
                // The string must match the property name exactly, or bound views will not
                // refresh.
                NotifyPropertyChanged("AutoKeywordUpdatedV");
            }
        }

        public System.Windows.Visibility ManuallyKeywordUpdatedV
        {
            get
            {
                return manuallyKeywordUpdatedV;
            }

            set
            {
                manuallyKeywordUpdatedV = value;
                NotifyPropertyChanged("ManuallyKeywordUpdatedV");
            }
        }

        public System.Windows.Visibility LivetileV
        {
            get
            {
                return livetileV;
            }

            set
            {
                livetileV = value;
                NotifyPropertyChanged("LivetileV");
            }
        }
    }
}
