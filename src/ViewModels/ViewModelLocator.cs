using System;
using System.Windows;

namespace Nokia.SpamFilter.UI.ViewModels
{
    /// <summary>
    /// This class provides the view models and
    /// the page flow direction to the pages
    /// </summary>
    public class ViewModelLocator : IDisposable
    {        
        /// <summary>
        /// SettingsViewModel instance
        /// </summary>
        private SettingsViewModel _settingsViewModel;

        /// <summary>
        /// MainPageViewModel instance
        /// </summary>
        private MainPageViewModel _mainPageViewModel;

        // Dispose all the resources in view model locator
        #region IDisposable Members

        /// <summary>
        /// Flag indicating if locator is already disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Dispose this instance and its local variables.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this instance and its local variables.
        /// </summary>
        /// <param name="disposing">Indicate whether the resource should be disposed or not</param>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The view model is disposed only on an explicit Dispose and only if it was ever
                // created. The finalizer path skips it.
                if (disposing)
                {
                    // Call dispose method of dependent instances
                    if (_settingsViewModel != null)
                    {
                        _settingsViewModel.Dispose();
                    }
                }
            }

            disposed = true;
        }

        /// <summary>
        /// Destructor of the view model locator
        /// </summary>
        ~ViewModelLocator()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// The view model instance
        /// </summary>
        public SettingsViewModel SettingsViewModel
        {
            get
            {
                // Created on first access and then shared by every page that binds here. Creating
                // it loads the saved settings and may start the expiry timer.
                if (_settingsViewModel == null)
                {
                    _settingsViewModel = new SettingsViewModel();
                }

                return _settingsViewModel;
            }
        }

        /// <summary>
        /// The main page's view model, created on first access and then shared.
        /// </summary>
        public MainPageViewModel MainPageViewModel
        {
            get
            {
                if (_mainPageViewModel == null)
                {
                    _mainPageViewModel = new MainPageViewModel();
                }

                return _mainPageViewModel;
            }
        }

        /// <summary>
        /// Gets the page flow direction.
        /// </summary>
        /// <returns />
        public FlowDirection FlowDirection
        {
            get 
            {
                // Requires Application.Current to be App. Any other type makes the cast null and
                // this line throws.
                var rootFrame = (Application.Current as App).RootFrame;
                // Read on every get, so it follows the root frame's current direction.
                return rootFrame.FlowDirection;
            }
        }
    }
}
