/*
 * Finds the installed Outlook's "major.minor" file version. It looks up outlook.exe's path under
 * the App Paths registry key, trying the current user first and the local machine second, then
 * reads that file's version resource. If no path is found or the file does not exist, the result
 * is "0".
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace TalraTec
{
    public class OfficeVersionDetector
    {
        private const string REG_KEY = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        public static string getVersion()
        {
            return GetMajorVersion(GetComponentPath(OfficeComponent.Outlook));
        }

        private static string GetMajorVersion(string _path)
        {
            // Stays "0" unless the file exists and its version can be read; for example,
            // FileMajorPart 16 and FileMinorPart 0 give "16.0", the form RegistryManager compares
            // against.
            string result = "0";
            if (File.Exists(_path))
            {
                try
                {
                    FileVersionInfo fi = FileVersionInfo.GetVersionInfo(_path);
                    result = fi.FileMajorPart.ToString() + "." + fi.FileMinorPart.ToString();
                }
                catch { }
            }
            return result;
        }

        private static string GetComponentPath(OfficeComponent _component)
        {
            string result = string.Empty;
            string componentFileName = string.Empty;
            switch (_component)
            {
                case OfficeComponent.Word:
                    componentFileName = "winword.exe";
                    break;
                case OfficeComponent.Excel:
                    componentFileName = "excel.exe";
                    break;
                case OfficeComponent.PowerPoint:
                    componentFileName = "powerpnt.exe";
                    break;
                case OfficeComponent.Outlook:
                    componentFileName = "outlook.exe";
                    break;
            }

            RegistryKey hkcu = Registry.CurrentUser;
            try
            {
                // The default, unnamed value of App Paths\<exe> holds the executable's full path.
                // A failure while opening or reading is swallowed and leaves result empty.
                hkcu = hkcu.OpenSubKey(REG_KEY + "\\" + componentFileName, false);
                if (hkcu != null)
                {
                    result = hkcu.GetValue(string.Empty).ToString();
                }
            }
            catch { }

            // The local machine hive is consulted only when the current-user lookup produced
            // nothing.
            RegistryKey hklm = Registry.LocalMachine;
            if (string.IsNullOrEmpty(result))
            {
                try
                {
                    hklm = hklm.OpenSubKey(REG_KEY + "\\" + componentFileName, false);
                    if (hklm != null)
                    {
                        result = hklm.GetValue(string.Empty).ToString();
                    }
                }
                catch { }
            }

            // Both variables now hold either the opened subkey, null, or the untouched root key;
            // ?. skips the nulls.
            hkcu?.Close();
            hklm?.Close();
            return result;
        }

        public enum OfficeComponent
        {
            Word,
            Excel,
            PowerPoint,
            Outlook
        }
    }
}
