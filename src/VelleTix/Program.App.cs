/*
 * Starts the application as a single instance: a named mutex tells the first process from later
 * ones, and a later one only signals the first to bring its window forward, then exits. The first
 * process applies a locale argument, creates the main window, starts a background worker that
 * waits on two named events, optionally checks for updates and then shows the window modally.
 * Closing the window sets the closing event, which ends the worker's loop. The registry key paths
 * used to record diagnostic pass times are defined here.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Globalization;
using System.Threading;
using System.Configuration;

namespace VelleTix
{
    class Program : Application
    {
        static Mutex _singleton = null;
        /// <summary>
        /// Named, so a second process opens the same event and can set it; auto-reset lets each
        /// signal wake the waiting loop once.
        /// </summary>
        static EventWaitHandle _BringToFrontEvent = new EventWaitHandle(false,
                                                                        EventResetMode.AutoReset,
                                                                        "VelleTix{8BC8FC34-F3AB-4BE1-B35A-0AA7C9FFEA2B}");
        /// <summary>
        /// Set when the main window closes, ending OnWaitEvents.
        /// </summary>
        static EventWaitHandle _ClosingEvent = new EventWaitHandle(false,
                                                                        EventResetMode.AutoReset,
                                                                        "VelleTix{8EB102DB-1D36-4F26-A1A5-2C710A893215}");
        public delegate void DelegateNoArguments();
        /// <summary>
        /// Values under these keys are named by a drive's device id and hold a pass time as a QWord
        /// FILETIME.
        /// </summary>
        public const string QuickDiagnosticsKey     = @"HKEY_CURRENT_USER\Software\ObsaVio\VelleTix\QuickDiagnostics\";
        public const string ExtendedDiagnosticsKey  = @"HKEY_CURRENT_USER\Software\ObsaVio\VelleTix\ExtendedDiagnostics\";
        public const string RegisteredDrivesKey     = @"HKEY_CURRENT_USER\Software\ObsaVio\VelleTix\RegisteredDrives\";

        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(Application.Current.MainWindow, e.Exception.Message,
                            Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the message.
            e.Handled = true;
        }
        private void OnBringToFront()
        {
            if(null != MainWindow)
            {
                MainWindow.WindowState = WindowState.Normal;
                // Setting and clearing Topmost lifts the window above others without leaving it
                // pinned on top.
                MainWindow.Topmost = true;
                MainWindow.Topmost = false;
                MainWindow.Activate();
            }
        }
        private void OnMainWindowClosing(Object sender, CancelEventArgs e)
        {
            _ClosingEvent.Set();
        }
        /// <summary>
        /// Runs on a worker thread; WaitAny returns the index of the signalled handle, 0 for
        /// bring-to-front and 1 for closing. Window work is queued to the UI dispatcher because
        /// this thread cannot touch the window, and exceptions are ignored so the loop keeps
        /// waiting.
        /// </summary>
        private void OnWaitEvents(Object sender, DoWorkEventArgs e)
        {
            bool done = false;
            EventWaitHandle[] ewh = new EventWaitHandle[] { _BringToFrontEvent, _ClosingEvent };
            while(!done)
            {
                try{
                switch(EventWaitHandle.WaitAny(ewh))
                {
                    case 0: //Bring To Front
                        Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new DelegateNoArguments(OnBringToFront));
                    break;
                    case 1:
                        done = true;
                        break;
                }
                }catch{}
            }
        }

        private void ProcessArguments(string[] args)
        {
            Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);

            foreach (string arg in args)
            {
                // Arguments are lowercased, so "Locale=de-DE" becomes "locale=de-de", splits into
                // ["locale","de-de"] and sets the UI culture; an unknown culture name is ignored.
                string item_to_process = arg.ToLower();
                if (item_to_process.StartsWith("locale"))
                {
                    string[] parsed = item_to_process.Split(new char[] { ' ', '\r', '\n', '=' }, StringSplitOptions.RemoveEmptyEntries);
                    string value = (parsed.Length > 1) ? parsed[1] : String.Empty;
                    if (!String.IsNullOrEmpty(value))
                    {
                        try
                        {
                            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(value);
                        }
                        catch{}
                    }
                }
            }

            if(null == MainWindow)
            {
                MainWindow = new MainWindow();
            }
            try
            {
                MainWindow.FontFamily = WDLocale.LocaleMgr.Instance.Font;
            }
            catch { }
            if (null != MainWindow)
            {
                BackgroundWorker wait_events_worker = new BackgroundWorker();
                wait_events_worker.DoWork += new DoWorkEventHandler(OnWaitEvents);
                wait_events_worker.RunWorkerAsync();
                {
                    string CheckForUpdate = ConfigurationManager.AppSettings["CheckForUpdates"];
                    bool check_update = true;
                    // TryParse sets the flag to false when it fails, so a missing or unparseable
                    // setting is reset to true.
                    if( false == bool.TryParse(CheckForUpdate, out check_update ))
                    {
                        check_update = true;
                    }
                    if(check_update)
                        WDControls.SoftwareUpdateDlg.CheckForUpdate(false);
                    MainWindow.Closing += new CancelEventHandler(OnMainWindowClosing);
                    // ShowDialog runs the message loop here, so this method returns only after the
                    // main window closes.
                    MainWindow.ShowDialog();
                }
            }
        }
        
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                bool created = false;
                // The mutex is requested as owned, and created reports whether this process made
                // it, which marks it as the first instance.
                using (_singleton = new Mutex(true, "VelleTix{CEDC5347-3605-4C93-A5A9-3988A02EAA57}", out created))
                {
                    if (created)
                    {
                        Program app = new Program();
                        app.ProcessArguments(args);
                    }
                    else
                    {
                        //Bring the other guy to front...
                        _BringToFrontEvent.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // Any startup failure is shown in full, including the stack trace.
                MessageBox.Show(e.ToString());
            }
        }
    }
}
