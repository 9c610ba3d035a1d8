// Stand-in for the maker's WDControls update dialog and its update server: reads the newest version
// number from the file or http address (on this machine) in the App.config setting
// WDControls.UpdateAddress, and names a newer version in a message box. An empty address checks nothing.
using System;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Windows;

namespace WDControls
{
    public class SoftwareUpdateDlg
    {
        /// <summary>
        /// With notifyAlways false, says nothing when there is no newer version or the check fails.
        /// </summary>
        public static void CheckForUpdate(bool notifyAlways)
        {
            string address = ConfigurationManager.AppSettings["WDControls.UpdateAddress"];
            if (String.IsNullOrWhiteSpace(address))
            {
                return;
            }
            AssemblyName program = Assembly.GetEntryAssembly().GetName();
            try
            {
                Version newest;
                using (WebClient client = new WebClient())
                {
                    // A relative file name is taken from the program's folder.
                    newest = Version.Parse(client.DownloadString(new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), address)).Trim());
                }
                if (newest > program.Version)
                {
                    MessageBox.Show(String.Format("Version {0} of {1} is available.", newest, program.Name), program.Name);
                }
                else if (notifyAlways)
                {
                    MessageBox.Show(String.Format("{0} {1} is the newest version.", program.Name, program.Version), program.Name);
                }
            }
            catch (Exception e)
            {
                if (notifyAlways)
                {
                    MessageBox.Show(e.Message, program.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
