using System;
using System.IO;
using Microsoft.Win32;

namespace TalraTec.Tests
{
    /// <summary>
    /// What Windows and the mail client leave in the registry: the Run key, the mail client
    /// stand-in under App Paths, and three accounts of its 16.0 profile, one of them no address,
    /// beside a subkey with no Account Name.
    /// Set up before RegistryManager is first touched, and removed after.
    /// </summary>
    public class TestRegistry : IDisposable
    {
        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public const string AppPathKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\outlook.exe";
        public const string ProfileKey = @"Software\Microsoft\Office\16.0\Outlook\Profiles\Outlook\9375CFF0413111d3B88A00104B2A6676";

        public static void CreateRunKey()
        {
            Registry.CurrentUser.CreateSubKey(RunKey).Close();
        }

        public TestRegistry()
        {
            CreateRunKey();
            using (RegistryKey appPath = Registry.CurrentUser.CreateSubKey(AppPathKey))
            {
                appPath.SetValue(string.Empty, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outlook.exe"));
            }
            SetAccount("00000002", "anna.berg@example.com");
            SetAccount("00000003", "Outlook Data File");
            SetAccount("00000004", "ben.hart@example.com");
            Registry.CurrentUser.CreateSubKey(ProfileKey + @"\00000005").Close();
        }

        private static void SetAccount(string key, string accountName)
        {
            using (RegistryKey account = Registry.CurrentUser.CreateSubKey(ProfileKey + @"\" + key))
            {
                account.SetValue("Account Name", accountName);
            }
        }

        public static object Value(string account, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProfileKey + @"\" + account))
            {
                return key.GetValue(name);
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AppPathKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\16.0", false);
        }
    }
}
