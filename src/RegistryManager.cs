/*
 * Reads and writes Outlook-related registry settings for the current user. It lists mail-profile
 * accounts, sets their new-mail and reply signatures, toggles the start-at-login Run entry and
 * lists identity addresses. The static constructor sets the roaming-signatures toggle and caches
 * the Office version, and every profile key path is derived from that cached version. Account
 * names count only if MailAddress accepts them. The async methods contain no await, so they run
 * synchronously and return completed tasks.
 */
using TalraTec.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace TalraTec
{

    public static class RegistryManager
    {

        /// <summary>
        /// Name of the Run value; InstallerCustomAction writes a value of the same name with the
        /// same " -m" form.
        /// </summary>
        private static string AppName = "TalraTec";

        public static string TalraTecRootKey
        {
            get { return @"SOFTWARE\TalraTec"; }
        }

        private static string WindowsStartupKey
        {
            get { return @"Software\Microsoft\Windows\CurrentVersion\Run"; }
        }

        /// <summary>
        /// Versions 12.0 and 14.0 share the Windows Messaging Subsystem path. Any other value, for
        /// example "16.0", gives SOFTWARE\Microsoft\Office\16.0\Outlook\Profiles\Outlook\ followed
        /// by ProfilesKey, and a detector result of "0" gives ...\Office\0\... in the same way.
        /// </summary>
        private static string OfficeUserProfilesKey
        {
            get
            {
                string path = string.Empty;
                switch (OfficeVersion)
                {
                    case "12.0":
                        path = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles\Outlook\9375CFF0413111d3B88A00104B2A6676";
                        break;
                    case "14.0":
                        path = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles\Outlook\9375CFF0413111d3B88A00104B2A6676";
                        break;
                    default:
                        path = @"SOFTWARE\Microsoft\Office\" + OfficeVersion + @"\Outlook\Profiles\Outlook\" + ProfilesKey;
                        break;
                }
                return path;
            }
        }

        /// <summary>
        /// Parent of every profile, not only the one named Outlook; GetOfficeUsersFromServer walks
        /// each profile under it.
        /// </summary>
        private static string OfficeServerUsersProfilesKey
        {
            get
            {
                string path = string.Empty;
                switch (OfficeVersion)
                {
                    case "12.0":
                        path = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
                        break;
                    case "14.0":
                        path = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
                        break;
                    default:
                        path = @"SOFTWARE\Microsoft\Office\" + OfficeVersion + @"\Outlook\Profiles";
                        break;
                }
                return path;
            }
        }

        private static string ProfilesKey
        {
            get
            {
                return @"9375CFF0413111d3B88A00104B2A6676";
            }
        }

        private static string Outlook16SetupKey
        {
            get { return @"SOFTWARE\Microsoft\Office\16.0\Outlook\Setup"; }
        }

        private static string DisableRoamingSignaturesKey
        {
            get { return "DisableRoamingSignaturesTemporaryToggle"; }
        }

        private static string UserPropertiesKey
        {
            get { return @"SOFTWARE\Microsoft\IdentityCRL\UserExtendedProperties"; }
        }

        private static string NewSignatureKey
        {
            get { return @"New Signature"; }
        }

        private static string ReplyForwardSignatureKey
        {
            get { return @"Reply-Forward Signature"; }
        }

        private static string AccountNameKey
        {
            get { return @"Account Name"; }
        }
         
        /// <summary>
        /// Assigned once in the static constructor; every profile path reads it.
        /// </summary>
        private static string OfficeVersion;

        /// <summary>
        /// Runs before the version is known: it targets the 16.0 Setup key whatever version is
        /// installed, and does nothing when that key is absent.
        /// </summary>
        static RegistryManager()
        {
            DisableRoamingSignatures();
            OfficeVersion = OfficeVersionDetector.getVersion();
        }

        /// <summary>
        /// Maps each account subkey name to its address, taken from OfficeUserProfilesKey. A
        /// missing profile key, or any version other than 14.0, 15.0 or 16.0 (including 12.0),
        /// returns an empty dictionary.
        /// </summary>
        public static async Task<Dictionary<string,string>> GetOfficeUsers()
        {
            Dictionary<string, string> userKeyValues = new Dictionary<string, string>();

            string userProfileKey = OfficeUserProfilesKey;

            RegistryKey users = Registry.CurrentUser.OpenSubKey(userProfileKey, true);
            if (users != null)
            {
                string[] userKeys;
                switch (OfficeVersion)
                {
                    case "14.0":
                        userKeys = users.GetSubKeyNames();
                        for (int i = 0; i < userKeys.Length; i++)
                        {
                            string userKey = userKeys[i];
                            // Here Account Name is binary: zero bytes are dropped and the rest are
                            // read as ASCII, so bytes 61 00 62 00 become 61 62 and read as "ab".
                            byte[] rawValues = (byte[])Registry.CurrentUser.OpenSubKey(userProfileKey + "\\" + userKey, true).GetValue(AccountNameKey, new byte[0]);
                            List<byte> accountNameBytes = new List<byte>();
                            for (int j = 0; j < rawValues.Length; j++)
                            {
                                if (rawValues[j] != 0)
                                {
                                    accountNameBytes.Add(rawValues[j]);
                                }
                            }
                            string email = Encoding.ASCII.GetString(accountNameBytes.ToArray());

                            if (IsEMail(email))
                            {
                                userKeyValues.Add(userKey, email);
                            }
                        }
                        break;

                    // The 15.0 branch decodes Account Name the same way as 14.0.
                    case "15.0":
                        userKeys = users.GetSubKeyNames();
                        for (int i = 0; i < userKeys.Length; i++)
                        {
                            string userKey = userKeys[i];
                            byte[] rawValues = (byte[])Registry.CurrentUser.OpenSubKey(userProfileKey + "\\" + userKey, true).GetValue(AccountNameKey, new byte[0]);
                            List<byte> accountNameBytes = new List<byte>();
                            for (int j = 0; j < rawValues.Length; j++)
                            {
                                if (rawValues[j] != 0)
                                {
                                    accountNameBytes.Add(rawValues[j]);
                                }
                            }
                            string email = Encoding.ASCII.GetString(accountNameBytes.ToArray());

                            if (IsEMail(email))
                            {
                                userKeyValues.Add(userKey, email);
                            }
                        }
                        break;

                    case "16.0":
                        userKeys = users.GetSubKeyNames();
                        for (int i = 0; i < userKeys.Length; i++)
                        {
                            string userKey = userKeys[i];
                            // In 16.0 the value is read as a plain string; a subkey without one reads as
                            // empty and is skipped.
                            string email = Registry.CurrentUser.OpenSubKey(userProfileKey + "\\" + userKey, true).GetValue(AccountNameKey, string.Empty).ToString();

                            if (IsEMail(email))
                            {
                                userKeyValues.Add(userKey, email);
                            }
                        }
                        break;
                }
            }
            return userKeyValues;
        }

        /// <summary>
        /// Walks every profile under OfficeServerUsersProfilesKey and each profile's ProfilesKey
        /// subkey, reading Account Name as a string for every version. Both keys must exist,
        /// because OpenSubKey results are used without a null check. Addresses that appear in
        /// several profiles are kept once for each profile.
        /// </summary>
        public static async Task<List<string>> GetOfficeUsersFromServer()
        {
            List<string> userList = new List<string>();

            string userProfileKey = OfficeServerUsersProfilesKey;

            RegistryKey users = Registry.CurrentUser.OpenSubKey(userProfileKey, true);
            string[] profilesKeys = users.GetSubKeyNames();
            foreach (string item in profilesKeys)
            {
                string currentKey = userProfileKey + "\\" + item + "\\" + ProfilesKey;
                RegistryKey currentUsers = Registry.CurrentUser.OpenSubKey(currentKey, true);
                string[] usersAccountKeys = currentUsers.GetSubKeyNames();
                foreach (string userKey in usersAccountKeys)
                {
                    string email = Registry.CurrentUser.OpenSubKey(currentKey + "\\" + userKey, true).GetValue(AccountNameKey, string.Empty).ToString();
                    if (IsEMail(email))
                    {
                        userList.Add(email);
                    }
                }
            }

            return userList;
        }

        /// <summary>
        /// Writes DWORD 1 only when the 16.0 Outlook Setup key exists.
        /// </summary>
        public static async Task DisableRoamingSignatures()
        {
            RegistryKey outlookSetup = Registry.CurrentUser.OpenSubKey(Outlook16SetupKey, true);
            outlookSetup?.SetValue(DisableRoamingSignaturesKey, 1, RegistryValueKind.DWord);
        }

        public static async Task<string[]> GetUserEmails()
        {
            // Subkey names under UserExtendedProperties are returned as the addresses; without the
            // key there are none.
            return Registry.CurrentUser.OpenSubKey(UserPropertiesKey)?.GetSubKeyNames() ?? new string[0];
        }

        /// <summary>
        /// A null list does nothing; users are handled in list order, each one awaited before the
        /// next.
        /// </summary>
        public static async Task SetDefaultSignatures(List<string> userKeys, string signatureName)
        {
            if (userKeys != null)
            {
                foreach (string userKey in userKeys)
                {
                    await SetSignatureForUser(userKey, signatureName);
                }

            }
        }

        /// <summary>
        /// Writes the same name to both New Signature and Reply-Forward Signature. userKey is an
        /// account subkey name as returned by GetOfficeUsers, and that subkey must exist.
        /// </summary>
        public static async Task SetSignatureForUser(string userKey, string signatureName)
        {
            RegistryKey user = Registry.CurrentUser.OpenSubKey(OfficeUserProfilesKey + "\\" + userKey, true);
            user.SetValue(NewSignatureKey, signatureName);
            user.SetValue(ReplyForwardSignatureKey, signatureName);
            user.Close();
        }

        /// <summary>
        /// true writes the executable path plus " -m"; false removes the value, and DeleteValue
        /// with false ignores a missing value.
        /// </summary>
        public static void SetStartupValue(bool isWinStartup)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(WindowsStartupKey, true);
            if (isWinStartup)
            {
                rk.SetValue(AppName, Application.ExecutablePath + " -m");
            }
            else
            {
                rk.DeleteValue(AppName, false);
            }
            rk.Close();
        }

        /// <summary>
        /// Checks only that a value named AppName exists, not what it holds.
        /// </summary>
        public static bool IsStartup()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(WindowsStartupKey, true))
            {
                return rk.GetValueNames().Contains(AppName);
            }
        }

        /// <summary>
        /// An address counts as valid when MailAddress accepts it; empty input is invalid too.
        /// </summary>
        private static bool IsEMail(string email)
        {
            try
            {
                new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

        }
    }
}
