/*
 * Drives a tab that runs a quick or extended self-test and a SMART status check on the selected
 * drive, and shows their progress and results. Progress arrives through a static drive event that
 * may fire on another thread and for any drive, so OnUpdateProgress moves it onto the UI thread
 * and drops events for other drives. Which test a status belongs to is read from button state:
 * while a test runs, its own button stays enabled with a Cancel caption and the other two are
 * disabled. Pass times are written to per-test registry keys under the drive's id, and the Drive
 * setter reads them back and resumes the display of a test still running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace VelleTix
{
    public partial class DiagnosticsTab : UserControl
    {
        /// <summary>
        /// Matches OnUpdateProgress so it can be queued on the dispatcher with the event arguments.
        /// </summary>
        public delegate void UpdateProgressDelegate(WDDM.DiagnosticStatusEventArgs e);

        /// <summary>
        /// The drive shown on the tab; null until Drive is set, and the click handlers use it
        /// without a check, relying on the setter disabling the buttons when it is null.
        /// </summary>
        private WDDM.WdDrive _Drive = null;

        public DiagnosticsTab()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The event is static, so the tab hears status for every drive, which is why
            // OnUpdateProgress compares device ids.
            WDDM.WdDrive.DiagnosticOperationStatusEvent += new EventHandler<WDDM.DiagnosticStatusEventArgs>(UpdateProgress);
        }
        /// <summary>
        /// The Quick button is enabled during a run only when the quick test is the one running, so
        /// its state picks the bar and text to update. The localized template is formatted with the
        /// percentage and any "%%" is then collapsed to "%", so a template written as "{0}%%" shows
        /// 40 as "40%".
        /// </summary>
        private void ShowProgress(int percentComplete)
        {
            string str = String.Empty;
            if (PART_Quick_Button.IsEnabled)
            {
                str = String.Format(WDLocale.LocaleMgr.Instance.LookupString("QUICK_TEST_RUNNING_prg", ""), percentComplete);
                PART_Quick_Progress.Value   = percentComplete;
                PART_QuickStatus.Text       = str.Replace("%%", "%");
            }
            else
            {
                str = String.Format(WDLocale.LocaleMgr.Instance.LookupString("EXTENDED_TEST_RUNNING_prg", ""), percentComplete);
                PART_Extended_Progress.Value = percentComplete;
                PART_Extended.Text = str.Replace("%%", "%");
            }
        }
        private void OnUpdateProgress(WDDM.DiagnosticStatusEventArgs e)
        {
            // Progress events can come from a worker thread; controls may only be touched on the
            // UI thread, so other threads take the BeginInvoke branch below.
            if (this.CheckAccess())
            {
                // The SMART button is disabled only while a test runs, so this check ignores stray
                // events when idle; events for another drive, or that arrive while the tab is
                // hidden, are dropped without any update.
                if ((null != _Drive) && (System.Windows.Visibility.Visible == Visibility) && e.DeviceUniqueId.Equals(_Drive.DeviceUniqueId) && (false == PART_SMART_Button.IsEnabled))
                {
                    ShowProgress(e.PercentComplete);

                    if (e.HasErrors)
                    {
                        // Marks the failure on whichever test is running, as chosen by the Quick
                        // button state.
                        if (PART_Quick_Button.IsEnabled)
                        {
                            PART_QuickStatus.Visibility = System.Windows.Visibility.Hidden;
                            PART_QuickStatus_Failed.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            PART_Extended.Visibility = System.Windows.Visibility.Hidden;
                            PART_Extended_Failed_Label.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else if(e.PercentComplete >= 100)
                    {
                        // A blank or missing setting falls back to "F", the full date and long
                        // time pattern.
                        string DateTimeFormat = System.Configuration.ConfigurationManager.AppSettings["DateTimeFormat"];
                        if(PART_Quick_Button.IsEnabled)
                        {
                            PART_QuickStatus.Text = string.Format("{0} {1}", WDLocale.LocaleMgr.Instance.LookupString("QUICK_TEST_PASSED_REALTIME_prg", ""), DateTime.Now.ToString(string.IsNullOrWhiteSpace(DateTimeFormat) ? "F" : DateTimeFormat));
                            try
                            {
                                // Stores the pass time as a FILETIME in a QWord value named by the
                                // device id; the Drive setter reads it back with
                                // DateTime.FromFileTime. Registry errors are ignored so the screen
                                // still shows the pass.
                                Microsoft.Win32.Registry.SetValue(Program.QuickDiagnosticsKey, _Drive.DeviceUniqueId, DateTime.Now.ToFileTime(), Microsoft.Win32.RegistryValueKind.QWord);
                            }
                            catch { }
                        }
                        else
                        {
                            PART_Extended.Text = string.Format("{0} {1}", WDLocale.LocaleMgr.Instance.LookupString("EXTENDED_TEST_PASSED_REALTIME_prg", ""), DateTime.Now.ToString(string.IsNullOrWhiteSpace(DateTimeFormat) ? "F" : DateTimeFormat));
                            try
                            {
                                Microsoft.Win32.Registry.SetValue(Program.ExtendedDiagnosticsKey, _Drive.DeviceUniqueId, DateTime.Now.ToFileTime(), Microsoft.Win32.RegistryValueKind.QWord);
                            }
                            catch { }
                        }
                    }
                    // Finished or failed: stop polling, turn the Cancel caption back into the test
                    // name and return all three buttons to idle; the status text is left showing
                    // the result.
                    if (e.HasErrors || (e.PercentComplete >= 100))
                    {
                        _Drive.DiagnosticTimer.Stop();
                        PART_Quick_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("QUICK_TEST_btn", "");
                        PART_Extended_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("EXTENDED_TEST_btn", "");

                        PART_Extended_Button.IsEnabled = true;
                        PART_SMART_Button.IsEnabled = true;
                        PART_Quick_Button.IsEnabled = true;
                        PART_Quick_Progress.Visibility = System.Windows.Visibility.Hidden;
                        PART_Extended_Progress.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            else
            {
                // Posts the same call to the UI thread, where CheckAccess succeeds and the branch
                // above runs.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new UpdateProgressDelegate(OnUpdateProgress), e);

            }
        }
        /// <summary>
        /// Adapts the static event to OnUpdateProgress; the setter and click handlers also call it
        /// directly to draw a test's first state at once.
        /// </summary>
        private void UpdateProgress(object sender, WDDM.DiagnosticStatusEventArgs e)
        {
            OnUpdateProgress(e);
        }




        /// <summary>
        /// Asks the drive to stop, then restores the idle state the completion path sets and also
        /// hides the SMART result. An exception from CancelDiagnostic is swallowed and skips all
        /// the resets after it.
        /// </summary>
        private void CancelTest()
        {
            try
            {
                _Drive.CancelDiagnostic();
                PART_Quick_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("QUICK_TEST_btn", "");
                PART_Extended_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("EXTENDED_TEST_btn", "");
                PART_SMART_Passed_Label.Visibility = System.Windows.Visibility.Hidden;
                PART_SMART_Failed_Label.Visibility = System.Windows.Visibility.Hidden;
                PART_Extended_Button.IsEnabled = true;
                PART_SMART_Button.IsEnabled = true;
                PART_Quick_Button.IsEnabled = true;
                PART_Quick_Progress.Visibility = System.Windows.Visibility.Hidden;
                PART_Extended_Progress.Visibility = System.Windows.Visibility.Hidden;
                _Drive.DiagnosticTimer.Stop();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Resets every control to idle, then shows the last recorded pass times and, when a test
        /// is already running on the new drive, resumes its progress display. A null value leaves
        /// the tab blank, its buttons disabled.
        /// </summary>
        public WDDM.WdDrive Drive
        {
            set
            {
                // Any failure while loading is swallowed, leaving the controls as far as they got.
                try
                {
                    PART_Extended_Button.IsEnabled = (null != value);
                    PART_SMART_Button.IsEnabled = (null != value);
                    PART_Quick_Button.IsEnabled = (null != value);
                    PART_Quick_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("QUICK_TEST_btn", "");
                    PART_Extended_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("EXTENDED_TEST_btn", "");
                    PART_SMART_Passed_Label.Visibility = System.Windows.Visibility.Hidden;
                    PART_SMART_Failed_Label.Visibility = System.Windows.Visibility.Hidden;
                    PART_Quick_Progress.Visibility = System.Windows.Visibility.Hidden;
                    PART_QuickStatus_Failed.Visibility = System.Windows.Visibility.Hidden;
                    PART_Extended_Progress.Visibility = System.Windows.Visibility.Hidden;
                    PART_Extended_Failed_Label.Visibility = System.Windows.Visibility.Hidden;
                    PART_Quick_Progress.Value = 0;
                    PART_Extended_Progress.Value = 0;
                    PART_QuickStatus.Text = string.Empty;
                    PART_QuickStatus.Visibility = System.Windows.Visibility.Visible;
                    PART_Extended.Text = string.Empty;
                    PART_Extended.Visibility = System.Windows.Visibility.Visible;
                    // Assigned only after the reset, so the previous drive's results never stay on
                    // screen for the new one.
                    _Drive = value;
                    if(null != _Drive)
                    {
                        string DateTimeFormat = System.Configuration.ConfigurationManager.AppSettings["DateTimeFormat"];

                        try
                        {
                            // A missing value returns null and leaves the status blank; a stored
                            // value is a FILETIME in local time once passed through FromFileTime.
                            object value_of_key = Microsoft.Win32.Registry.GetValue(Program.QuickDiagnosticsKey, _Drive.DeviceUniqueId, null);
                            if (value_of_key != null)
                            {
                                DateTime last_passed = DateTime.FromFileTime(Convert.ToInt64(value_of_key));
                                PART_QuickStatus.Text = string.Format("{0} {1}", WDLocale.LocaleMgr.Instance.LookupString("QUICK_TEST_PASSED_HISTORICAL_prg", ""), last_passed.ToString(string.IsNullOrWhiteSpace(DateTimeFormat) ? "F" : DateTimeFormat));
                            }
                        }
                        catch { }
                        try
                        {
                            object value_of_key = Microsoft.Win32.Registry.GetValue(Program.ExtendedDiagnosticsKey, _Drive.DeviceUniqueId, null);
                            if (value_of_key != null)
                            {
                                DateTime last_passed = DateTime.FromFileTime(Convert.ToInt64(value_of_key));
                                PART_Extended.Text = string.Format("{0} {1}", WDLocale.LocaleMgr.Instance.LookupString("EXTENDED_TEST_PASSED_HISTORICAL_prg", ""), last_passed.ToString(string.IsNullOrWhiteSpace(DateTimeFormat) ? "F" : DateTimeFormat));
                            }
                        }
                        catch { }

                        // A test started earlier, perhaps while another drive was selected, is
                        // still running: restart polling and set the buttons so the running test's
                        // button is Cancel and the SMART button is disabled, which lets the status
                        // sent below pass the filter in OnUpdateProgress.
                        if (_Drive.DiagnosticsInProcess)
                        {
                            WDDM.DiagnosticStatusEventArgs e;
                            switch (_Drive.Op)
                            {
                                case WDDM.SelfTestCodes.ExtendedSelfTest:
                                    _Drive.DiagnosticTimer.Start();
                                    PART_Extended_Button.IsEnabled  = true;
                                    PART_SMART_Button.IsEnabled     = false;
                                    PART_Quick_Button.IsEnabled     = false;
                                    e = new WDDM.DiagnosticStatusEventArgs(
                                        _Drive.DeviceUniqueId,
                                        WDDM.DiagnosticOperations.Extended,
                                        System.String.Empty);
                                    PART_Extended_Progress.Visibility = System.Windows.Visibility.Visible;
                                    PART_Extended_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("CANCEL_btn", "");
                                    UpdateProgress(this, e);
                                    break;
                                case WDDM.SelfTestCodes.ShortSelfTest:
                                    _Drive.DiagnosticTimer.Start();
                                    PART_Quick_Button.IsEnabled     = true;
                                    PART_SMART_Button.IsEnabled     = false;
                                    PART_Extended_Button.IsEnabled  = false;
                                    e = new WDDM.DiagnosticStatusEventArgs(
                                        _Drive.DeviceUniqueId,
                                        WDDM.DiagnosticOperations.Quick,
                                        String.Empty);
                                    PART_QuickStatus.Visibility = System.Windows.Visibility.Visible;
                                    PART_Quick_Progress.Visibility = System.Windows.Visibility.Visible;
                                    PART_Quick_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("CANCEL_btn", "");
                                    UpdateProgress(this, e);
                                    break;
                                // Any other operation code is treated as idle with every button
                                // enabled.
                                default:
                                    PART_SMART_Button.IsEnabled = true;
                                    PART_Quick_Button.IsEnabled = true;
                                    PART_Extended_Button.IsEnabled = true;
                                    PART_Extended_Progress.Visibility = System.Windows.Visibility.Hidden;
                                    PART_Quick_Progress.Visibility = System.Windows.Visibility.Hidden;
                                    break;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads the SMART status synchronously and shows exactly one of the passed or failed
        /// labels.
        /// </summary>
        private void OnRunSMART(object sender, RoutedEventArgs e)
        {
            bool result = _Drive.QuickSMARTStatus;
            PART_SMART_Passed_Label.Visibility = result ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            PART_SMART_Failed_Label.Visibility = result ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        private void OnRunQuick(object sender, RoutedEventArgs e)
        {
            // The same button starts and cancels: if it is enabled while the drive reports a test
            // in process, the click means Cancel.
            if (PART_Quick_Button.IsEnabled && _Drive.DiagnosticsInProcess)
            {
                CancelTest();
                PART_QuickStatus.Text = WDLocale.LocaleMgr.Instance.LookupString("QUICK_TEST_CANCELED_prg", "");
            }
            else
            {
                // Starts the test, then disables SMART and Extended; a disabled SMART button is
                // what lets later progress events through the filter, and the disabled Extended
                // button makes ShowProgress use the quick bar.
                _Drive.PerformQuickDriveTest();
                PART_Quick_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("CANCEL_btn", "");
                PART_QuickStatus.Visibility = System.Windows.Visibility.Visible;
                PART_QuickStatus_Failed.Visibility = System.Windows.Visibility.Hidden;
                PART_SMART_Button.IsEnabled = false;
                PART_Extended_Button.IsEnabled = false;
                WDDM.DiagnosticStatusEventArgs args = new WDDM.DiagnosticStatusEventArgs(
                    _Drive.DeviceUniqueId,
                    WDDM.DiagnosticOperations.Quick,
                    "start");
                PART_Quick_Progress.Visibility = System.Windows.Visibility.Visible;
                UpdateProgress(this, args);
            }
        }

        private void OnRunExtended(object sender, RoutedEventArgs e)
        {
            // Mirrors OnRunQuick for the extended test.
            if (PART_Extended_Button.IsEnabled && _Drive.DiagnosticsInProcess)
            {
                CancelTest();
                PART_Extended.Text = WDLocale.LocaleMgr.Instance.LookupString("EXTENDED_TEST_CANCELED_prg", "");
            }
            else
            {
                // With the Quick button disabled below, ShowProgress and the error path pick the
                // extended controls for this run, whatever operation the initial status names.
                _Drive.PerformCompleteDriveTest();
                PART_Extended_Label.Text = WDLocale.LocaleMgr.Instance.LookupString("CANCEL_btn", "");
                PART_Extended.Visibility = System.Windows.Visibility.Visible;
                PART_Extended_Failed_Label.Visibility = System.Windows.Visibility.Hidden;
                PART_Quick_Button.IsEnabled = false;
                PART_SMART_Button.IsEnabled = false;
                WDDM.DiagnosticStatusEventArgs args = new WDDM.DiagnosticStatusEventArgs(
                    _Drive.DeviceUniqueId,
                    WDDM.DiagnosticOperations.Quick,
                    "start");
                PART_Extended_Progress.Visibility = System.Windows.Visibility.Visible;
                UpdateProgress(this, args);
            }
        }
    }
}
