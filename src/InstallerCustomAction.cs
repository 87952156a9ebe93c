/*
 * Runs as an installer custom action. On install it captures the uid, port and token parameters
 * and records them in the install state. It then writes the per-user settings, patches the port
 * into the app's config file and registers a start-at-login entry. Settings are chosen in this
 * order: uid, then token-based sign-in, then migration from an existing settings file, then a
 * legacy file under Documents, then defaults. On uninstall it removes the login entry, deletes the
 * signature files tied to the current settings and deletes the settings file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using TalraTec.Helpers;
using TalraTecApi;
using TalraTecApi.Model;

namespace TalraTec
{
    [RunInstaller(true)]
    public class InstallerCustomAction : Installer
    {
        /// <summary>
        /// Kept unexpanded so that each read of SignatureFolderPath expands %appdata% for the user
        /// the action runs as.
        /// </summary>
        private const string SIGNATURE_FOLDER_PATH = "%appdata%\\Microsoft\\Signatures";
        private IContainer components;
        private string SignatureFolderPath { get { return Environment.ExpandEnvironmentVariables(SIGNATURE_FOLDER_PATH); } }
        private string SettingsFilePath { get { return Environment.ExpandEnvironmentVariables(@"%appdata%\TalraTec\settings.xml"); } }
        private string OldSettingsFilePath { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TalraTec\settings.xml"; } }

        /// <summary>
        /// Builds the file name from the SignatureName setting with spaces turned into underscores,
        /// so a name of "My Sig" gives ...\Signatures\My_Sig.htm.
        /// </summary>
        private string TeamsSignaturePath { get { return SignatureFolderPath + @"\" + SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_") + ".htm"; } }

        public InstallerCustomAction()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameters go into stateSaver before base.Install runs, and ApplyParams runs only
        /// after the base installers have finished.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            CustomParameters customParameters = new CustomParameters(this.Context);
            SaveCustomParametersInStateSaverDictionary(stateSaver, customParameters);

            base.Install(stateSaver);
            ApplyParams(customParameters);
        }

        /// <summary>
        /// Overwrites a key that already exists, because IDictionary.Add throws on a duplicate key;
        /// null values are stored as they are.
        /// </summary>
        private void SaveCustomParametersInStateSaverDictionary(IDictionary stateSaver, CustomParameters customParameters)
        {
            if (stateSaver.Contains(CustomParameters.Keys.Uid))
                stateSaver[CustomParameters.Keys.Uid] = customParameters.Uid;
            else
                stateSaver.Add(CustomParameters.Keys.Uid, customParameters.Uid);

            if (stateSaver.Contains(CustomParameters.Keys.Port))
                stateSaver[CustomParameters.Keys.Port] = customParameters.Port;
            else
                stateSaver.Add(CustomParameters.Keys.Port, customParameters.Port);

            if (stateSaver.Contains(CustomParameters.Keys.Token))
                stateSaver[CustomParameters.Keys.Token] = customParameters.Token;
            else
                stateSaver.Add(CustomParameters.Keys.Token, customParameters.Token);
        }

        /// <summary>
        /// Any failure of the sign-in call yields an empty TeamsUserInfo instead of an exception,
        /// so ApplyParams goes on with that object's default property values.
        /// </summary>
        private async Task<TeamsUserInfo> LogInEmployee(string token)
        {
            try
            {
                return await WebApi.TeamsUserAuthorizeByInstall(token);
            }
            catch (Exception e)
            {
                return new TeamsUserInfo();
            }
        }

        private static string SOLO_KEY = "solo_";
        private static string TEAMS_KEY = "teams_";
        private static string ONE_TEAMS_KEY = "one_";

        /// <summary>
        /// Works in three separate blocks: settings, port and login entry. An exception in the
        /// settings block is discarded, so the later blocks still run, while an exception in the
        /// port block propagates out of Install.
        /// </summary>
        private void ApplyParams(CustomParameters parameters)
        {
            try
            {
                if (!string.IsNullOrEmpty(parameters.Token))
                {
                    // .Result blocks the installer thread until the asynchronous sign-in
                    // completes.
                    TeamsUserInfo userInfo = LogInEmployee(parameters.Token).Result;
                    SettingsManager.InitSettingsFile("", "teams", userInfo.Signature_Token, userInfo.Email, "true", "Teams Signature");
                }


                // A uid on the command line wins and replaces the team settings written just
                // above. Otherwise, with no token either, settings migrate from the current file,
                // then the legacy file, then fall back to defaults.
                if (!string.IsNullOrEmpty(parameters.Uid))
                {
                    SettingsManager.InitSettingsFile(parameters.Uid, "", "", "", "true", "Teams Signature");
                }
                else if (!string.IsNullOrEmpty(parameters.Token))
                {
                    // The team settings written above stay as they are.
                }
                else if (File.Exists(SettingsFilePath))
                {
                    // All four values are read before the file is deleted on the next step,
                    // because each reader loads the file from disk.
                    string appType = GetAppType(SettingsFilePath);
                    string userId = GetUserId(SettingsFilePath);
                    string userEmail = GetUserEmail(SettingsFilePath);
                    string teamsToken = GetTeamsToken(SettingsFilePath);

                    File.Delete(SettingsFilePath);

                    // A stored uid takes precedence over a stored email, and with neither present
                    // the defaults are written. These migration calls pass "false" where the
                    // fresh-install branches pass "true".
                    if (!string.IsNullOrEmpty(userId))
                    {
                        SettingsManager.InitSettingsFile(userId, "", "", "", "false", "Teams Signature");
                    }
                    else if (!string.IsNullOrEmpty(userEmail))
                    {
                        SettingsManager.InitSettingsFile("", appType, teamsToken, userEmail, "false", "Teams Signature");
                    }
                    else
                    {
                        SettingsManager.InitSettingsFile("", "", "", "", "true", "Teams Signature");
                    }
                }
                else if (File.Exists(OldSettingsFilePath))
                {
                    // Only the uid is carried over from the legacy file, and this call passes
                    // "true" like a fresh install.
                    string userId = GetUserId(OldSettingsFilePath);
                    File.Delete(OldSettingsFilePath);
                    SettingsManager.InitSettingsFile(userId, "", "", "", "true", "Teams Signature");
                }
                else
                {
                    SettingsManager.InitSettingsFile("", "", "", "", "true", "Teams Signature");
                }
            }
            catch (Exception e)
            {

            }

            if (!string.IsNullOrEmpty(parameters.Port))
            {
                // Finds AppSettings.config beside the installed executable by replacing the exe
                // name in the assemblypath parameter, so C:\App\TalraTec.exe becomes
                // C:\App\AppSettings.config.
                var appConfig = Context.Parameters["assemblypath"].ToString().Replace("TalraTec.exe", "AppSettings.config");
                var appConfigBody = File.ReadAllText(appConfig);
                // A plain text replace: every occurrence of 9081 anywhere in the file becomes the
                // given port, for example 8080.
                File.WriteAllText(appConfig, appConfigBody.Replace("9081", parameters.Port));
            }

            try
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                // Registers start at login with "-m", the same entry SetStartupValue manages.
                rk.SetValue("TalraTec", Context.Parameters["assemblypath"].ToString() + " -m");
                rk.Close();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Each cleanup step has its own try, so a failure while removing the login entry does not
        /// stop the settings cleanup. DeleteValue with false does not throw when the value is
        /// absent.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // Removes the start-at-login entry that Install wrote.
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true).DeleteValue("TalraTec", false);
            }
            catch (Exception e)
            {
            }

            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    UserInfo userInfo = new UserInfo();
                    // The type comes from SettingsManager's loaded parameters, not from a fresh
                    // read of the file. For "solo", the files to delete are found by asking the
                    // web API for the user's signatures; any other type removes only the file at
                    // TeamsSignaturePath.
                    if (SettingsManager.SettingsParameters[SettingsManager.Attributes.Type].Equals("solo"))
                    {
                        userInfo.UserId = SettingsManager.UserId;

                        // Returning here also skips deleting the settings file.
                        if (string.IsNullOrEmpty(userInfo.UserId))
                            return;

                        // Wait() blocks until the search and the deletions finish; an exception
                        // inside arrives as an AggregateException and is caught below.
                        Task.Run(async () =>
                        {
                            UserInfo mUserInfo = await WebApi.SearchUser(SettingsManager.UserId, SettingsManager.URL);
                            if (mUserInfo == null)
                                return;
                            foreach (Signature sig in mUserInfo.Signatures.Values)
                            {
                                // Uses each signature's Title plus ".htm" without the
                                // space-to-underscore change that TeamsSignaturePath applies.
                                string sigFullpath = SignatureFolderPath + @"\" + sig.Title + ".htm";
                                if (File.Exists(sigFullpath))
                                    File.Delete(sigFullpath);
                            }
                        }).Wait();
                    }
                    else
                    {
                        if (File.Exists(TeamsSignaturePath))
                        {
                            File.Delete(TeamsSignaturePath);
                        }
                    }
                    File.Delete(SettingsFilePath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception! " + e.Message);
            }
        }

        /// <summary>
        /// Returns the Type attribute of the first App child of the root element, or empty if there
        /// is no such child. A matching node without the attribute makes GetNamedItem return null,
        /// and reading Value then throws.
        /// </summary>
        private static string GetAppType(string filepath)
        {
            XmlDocument docReader = new XmlDocument();
            docReader.Load(filepath);

            foreach (XmlNode node in docReader.DocumentElement)
            {
                if (node.Name.Equals(SettingsManager.Nodes.App))
                {
                    return node.Attributes.GetNamedItem(SettingsManager.Attributes.Type).Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same scan as GetAppType, taking the Uid attribute of the first User child.
        /// GetUserEmail and GetTeamsToken read other attributes of that same node.
        /// </summary>
        private static string GetUserId(string filepath)
        {
            XmlDocument docReader = new XmlDocument();
            docReader.Load(filepath);

            foreach (XmlNode node in docReader.DocumentElement)
            {
                if (node.Name.Equals(SettingsManager.Nodes.User))
                {
                    return node.Attributes.GetNamedItem(SettingsManager.Attributes.Uid).Value;
                }
            }
            return string.Empty;
        }

        private static string GetUserEmail(string filepath)
        {
            XmlDocument docReader = new XmlDocument();
            docReader.Load(filepath);

            foreach (XmlNode node in docReader.DocumentElement)
            {
                if (node.Name.Equals(SettingsManager.Nodes.User))
                {
                    return node.Attributes.GetNamedItem(SettingsManager.Attributes.Email).Value;
                }
            }
            return string.Empty;
        }

        private static string GetTeamsToken(string filepath)
        {
            XmlDocument docReader = new XmlDocument();
            docReader.Load(filepath);

            foreach (XmlNode node in docReader.DocumentElement)
            {
                if (node.Name.Equals(SettingsManager.Nodes.User))
                {
                    return node.Attributes.GetNamedItem(SettingsManager.Attributes.SignatureToken).Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Disposes the component container only on an explicit Dispose, then lets the base
        /// Installer release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
