// Stand-in for the maker's WDDM drive library and its drives: the real library talks to the drives
// through the device, which can't be had here. The drives are read from the text file named by the
// App.config setting WDDM.DrivesFile, and a self-test is timed, not run on a drive.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace WDDM
{
    public class WdDrive
    {
        static readonly TimeSpan QuickTestLength    = TimeSpan.FromSeconds(10);
        static readonly TimeSpan ExtendedTestLength = TimeSpan.FromSeconds(60);

        public static event EventHandler<DiagnosticStatusEventArgs> DiagnosticOperationStatusEvent;

        private readonly object _lock = new object();
        private readonly bool _SelfTestsFail;
        private DateTime _TestStarted;

        /// <summary>
        /// Lists the drives of the drive file: one line a drive, as "unique id,SMART passes,self-tests fail",
        /// for example "WD-WCC4E1234567,true,false". A missing file lists no drive.
        /// </summary>
        public static List<WdDrive> GetDrives()
        {
            List<WdDrive> drives = new List<WdDrive>();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["WDDM.DrivesFile"] ?? "drives.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] fields = line.Split(',');
                    if (3 == fields.Length)
                    {
                        drives.Add(new WdDrive(fields[0].Trim(), bool.Parse(fields[1]), bool.Parse(fields[2])));
                    }
                }
            }
            return drives;
        }

        private WdDrive(string deviceUniqueId, bool smartPasses, bool selfTestsFail)
        {
            DeviceUniqueId = deviceUniqueId;
            QuickSMARTStatus = smartPasses;
            _SelfTestsFail = selfTestsFail;
            Op = SelfTestCodes.None;
            // Ticks come on a worker thread.
            DiagnosticTimer = new System.Timers.Timer(1000);
            DiagnosticTimer.Elapsed += OnDiagnosticTimer;
        }

        public string DeviceUniqueId { get; private set; }
        public bool QuickSMARTStatus { get; private set; }
        public bool DiagnosticsInProcess { get; private set; }
        /// <summary>
        /// The self-test in process.
        /// </summary>
        public SelfTestCodes Op { get; private set; }
        public System.Timers.Timer DiagnosticTimer { get; private set; }

        public void PerformQuickDriveTest()
        {
            StartTest(SelfTestCodes.ShortSelfTest);
        }

        public void PerformCompleteDriveTest()
        {
            StartTest(SelfTestCodes.ExtendedSelfTest);
        }

        public void CancelDiagnostic()
        {
            lock (_lock)
            {
                EndTest();
            }
        }

        private void StartTest(SelfTestCodes op)
        {
            lock (_lock)
            {
                _TestStarted = DateTime.Now;
                Op = op;
                DiagnosticsInProcess = true;
            }
            DiagnosticTimer.Start();
        }

        private void EndTest()
        {
            DiagnosticsInProcess = false;
            Op = SelfTestCodes.None;
            DiagnosticTimer.Stop();
        }

        /// <summary>
        /// Reports the progress of the test in process; a drive whose self-tests fail reports errors half way.
        /// </summary>
        private void OnDiagnosticTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            DiagnosticStatusEventArgs args;
            lock (_lock)
            {
                if (!DiagnosticsInProcess)
                {
                    return;
                }
                DiagnosticOperations operation = (SelfTestCodes.ShortSelfTest == Op) ? DiagnosticOperations.Quick : DiagnosticOperations.Extended;
                TimeSpan length = (DiagnosticOperations.Quick == operation) ? QuickTestLength : ExtendedTestLength;
                args = new DiagnosticStatusEventArgs(DeviceUniqueId, operation, String.Empty);
                args.PercentComplete = (int)Math.Min(100, (DateTime.Now - _TestStarted).Ticks * 100 / length.Ticks);
                args.HasErrors = _SelfTestsFail && (args.PercentComplete >= 50);
                if (args.HasErrors || (args.PercentComplete >= 100))
                {
                    EndTest();
                }
            }
            EventHandler<DiagnosticStatusEventArgs> handler = DiagnosticOperationStatusEvent;
            if (null != handler)
            {
                handler(this, args);
            }
        }
    }
}
