/*
 * Lists the drives that WdDrive.GetDrives returns, and enables the tabs only when there is at
 * least one, selecting the first. OnDriveSelected hands the selected drive to the diagnostics tab
 * and shows whether it is registered. OnRegister writes the entered name and email under the
 * drive's id in the registry and refreshes the labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace VelleTix
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            PART_Drives.ItemsSource = WDDM.WdDrive.GetDrives();
            // An empty drive list leaves the tabs disabled and nothing selected.
            PART_Tabs.IsEnabled = PART_Drives.HasItems;
            if (PART_Drives.HasItems)
            {
                PART_Drives.SelectedIndex = 0;
            }
        }

        private WDDM.WdDrive SelectedDrive
        {
            get { return PART_Drives.SelectedItem as WDDM.WdDrive; }
        }

        private void OnDriveSelected(object sender, SelectionChangedEventArgs e)
        {
            PART_DiagnosticsTab.Drive = SelectedDrive;
            ShowRegistration();
        }

        /// <summary>
        /// A drive is registered when a value named by its id stands under Program.RegisteredDrivesKey.
        /// </summary>
        private void ShowRegistration()
        {
            // Any value counts, whatever its text; GetValue gives null when the key is missing,
            // and the null default when the value is.
            bool registered = null != Microsoft.Win32.Registry.GetValue(Program.RegisteredDrivesKey, SelectedDrive.DeviceUniqueId, null);
            PART_Registered_Label.Visibility = registered ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            PART_NotRegistered_Label.Visibility = registered ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        private void OnRegister(object sender, RoutedEventArgs e)
        {
            RegistrationInfo info = new RegistrationInfo();
            info.FirstName = PART_FirstName.Text;
            info.LastName = PART_LastName.Text;
            info.EmailAddress = PART_EmailAddress.Text;
            // The value's text is RegistrationInfo.ToString, comma-separated name and email.
            Microsoft.Win32.Registry.SetValue(Program.RegisteredDrivesKey, SelectedDrive.DeviceUniqueId, info.ToString());
            ShowRegistration();
        }
    }
}
