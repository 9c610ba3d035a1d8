/*
 * Presents drive-utility state to the window through data binding: device data and the application
 * title are read from the model, while an enabled flag and the cursor name derived from it are
 * kept locally. Close, help and about commands are each created on first access and then reused.
 * The help and about commands also record the action through the analytics logger.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

using MVVM;
using WDLocale;
using ObsaVio.Analytics;
using ObsaVio.DevicePlugin;

namespace ObsaVio.DriveUtilities.ViewModels
{
    class DriveUtilitiesViewModel : ObservableObject
    {
        private bool _isEnabled;
        private readonly DriveUtilitiesModel Model;

        protected ICommand closeCommand;
        protected ICommand helpCommand;
        protected ICommand aboutCommand;

        /// <summary>
        /// The flag is set before the model is assigned, so its change notifications fire during
        /// construction.
        /// </summary>
        public DriveUtilitiesViewModel(DriveUtilitiesModel model)
        {
            IsEnabled = true;
            Model = model;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged(() => IsEnabled);
                // Cursor has no field of its own, so it is re-announced here whenever the flag
                // changes.
                NotifyPropertyChanged(() => Cursor);
            }
        }

        public string Cursor
        {
            get
            {
                // For example, setting IsEnabled to false makes this return "Wait".
                return IsEnabled ? "Arrow" : "Wait";
            }
        }
        
        public DevicesViewModel DevicesViewModel
        {
            get { return Model.DevicesViewModel; }
        }

        public IDeviceViewModel SelectedDevice
        {
            get { return Model.SelectedDevice; }
            set { NotifyPropertyChanged(() => SelectedDevice); }
        }

        public string ApplicationTitle
        {
            get
            {
                return Model.ApplicationTitle;
            }
        }

        public virtual ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    // Ends the application with exit code 0.
                    closeCommand = new RelayCommand(param => Application.Current.Shutdown(0));
                }
                return closeCommand;
            }
        }

        public virtual ICommand HelpCommand
        {
            get
            {
                if (helpCommand == null)
                {
                    helpCommand = new RelayCommand(param =>
                        {
                            // The file name is a localized string looked up by key and joined to
                            // the locale directory, so each language can point to its own help
                            // page.
                            Process.Start(
                                new ProcessStartInfo(Path.Combine(LocaleMgr.Instance.LocaleDir,
                                                                  LocaleMgr.Instance.LookupString("WD_Utilities_Help_HTML_inf", null))));
                            // This runs only after Process.Start returns, so no help event is
                            // logged if starting the process throws.
                            AnalitycsLogger.Instance.LogHelp();
                        }
                    );
                }
                return helpCommand;
            }
        }

        public virtual ICommand AboutCommand
        {
            get
            {
                if (aboutCommand == null)
                {
                    aboutCommand = new RelayCommand(param =>
                        {
                            // ShowDialog blocks until the dialog closes, so the about event below
                            // is logged only after the user dismisses it.
                            new About { FontFamily = Application.Current.MainWindow.FontFamily, Owner = Application.Current.MainWindow }
                                .ShowDialog();
                            AnalitycsLogger.Instance.LogAbout();
                        }
                    );
                }
                return aboutCommand;
            }
        }
    }
}
