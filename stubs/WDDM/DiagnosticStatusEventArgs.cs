// Stand-in for the maker's WDDM drive library: the status of a drive's self-test, as the drive
// stand-in WdDrive reports it.
using System;

namespace WDDM
{
    public enum SelfTestCodes
    {
        None,
        ShortSelfTest,
        ExtendedSelfTest
    }

    public enum DiagnosticOperations
    {
        Quick,
        Extended
    }

    public class DiagnosticStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The program reads neither the operation nor the status text back.
        /// </summary>
        public DiagnosticStatusEventArgs(string deviceUniqueId, DiagnosticOperations operation, string status)
        {
            DeviceUniqueId = deviceUniqueId;
        }

        public string DeviceUniqueId { get; private set; }
        public int PercentComplete { get; internal set; }
        public bool HasErrors { get; internal set; }
    }
}
