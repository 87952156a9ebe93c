/*
 * Compares the server's version string with the running assembly's version. When they differ, it
 * shows UpdateWindow as a modal dialog and opens the download URL only if the dialog returns true.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using TalraTec.Helpers;
using TalraTec.Models;
using TalraTec.Views;
using TalraTecApi;
using TalraTecApi.Model;

namespace TalraTec.Services
{
    public class UpdateCheckService
    {
        #region Private Fields

        private static Window _updateWindow;

        #endregion

        #region Public Methods

        public static async Task CheckUpdate()
        {
            VersionInfo serverVersion = await WebApi.GetVersion();

            // A failed version request ends the check without any message.
            if (serverVersion == null)
                return;

            Console.WriteLine("Update Check Service : \nActual Version : " + serverVersion.Version + "\tCurrent Version : " + CurrentVersion + ";");


            // This is plain string inequality, so an older server version also prompts, and a
            // server value of 1.2.0 counts as different from the assembly's four-part 1.2.0.0.
            if (!serverVersion.Version.Equals(CurrentVersion))
            {
                Console.WriteLine("Update Check Service : Have More Actual Version!");
                _updateWindow = new UpdateWindow();
                if (_updateWindow.ShowDialog() == true)
                {
                    Process.Start(serverVersion.DownloadUrl);
                }
            }
        }

        #endregion

        #region Private Properties

        private static string CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        #endregion
    }
}
