/*
 * Each test builds an InstallerCustomAction with a hand-filled InstallContext, runs Install or
 * Uninstall, then checks the results through SettingsManager, the Signatures folder under
 * %appdata%, the config file beside the exe and the current user's Run key. xUnit creates the
 * class afresh for every test, so the constructor and Dispose run around each one. The constructor
 * starts the test server, creates the Run key, makes a new exe folder whose config points at port
 * 9081 and removes any settings file. Dispose deletes that folder and the legacy settings file.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using TalraTec.Helpers;
using Xunit;

namespace TalraTec.Tests
{
    /// <summary>
    /// Install and Uninstall as the installer host calls them, with TalraTec.exe's path in a
    /// folder of its own.
    /// </summary>
    public class InstallerCustomActionTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp folder gives each test its own exe folder; Dispose deletes
        /// it with everything in it.
        /// </summary>
        private readonly string _exeFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _signatureFolder = Environment.ExpandEnvironmentVariables(@"%appdata%\Microsoft\Signatures");
        private readonly string _legacySettingsFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TalraTec\settings.xml";

        public InstallerCustomActionTests()
        {
            TestServer.Start();
            TestRegistry.CreateRunKey();
            Directory.CreateDirectory(_exeFolder);
            Directory.CreateDirectory(_signatureFolder);
            // Seeds the config beside the exe with ServerLink at port 9081;
            // InstallWithPortRewritesServerLink expects Install to change the address in this
            // file.
            File.WriteAllText(Path.Combine(_exeFolder, "AppSettings.config"), "<appSettings><add key=\"ServerLink\" value=\"http://localhost:9081\" /></appSettings>");
            // Removing any settings file makes each test start as a fresh install unless the test
            // writes one itself.
            File.Delete(SettingsManager.SettingsFilePath);
        }

        public void Dispose()
        {
            Directory.Delete(_exeFolder, true);
            File.Delete(_legacySettingsFile);
        }

        private InstallerCustomAction Installer(params string[] options)
        {
            // This is built the same way as in the Install example program: an empty
            // InstallContext whose Parameters are filled by hand.
            var context = new InstallContext(null, new string[0]);
            context.Parameters["assemblypath"] = Path.Combine(_exeFolder, "TalraTec.exe");
            // Options come in name/value pairs, so their count must be even; Installer("uid",
            // "1001") sets Parameters["uid"] to "1001".
            for (int i = 0; i < options.Length; i += 2)
            {
                context.Parameters[options[i]] = options[i + 1];
            }
            return new InstallerCustomAction { Context = context };
        }

        [Fact]
        public void InstallWithUidWritesSoloSettingsAndStartsWithWindows()
        {
            Installer("uid", "1001").Install(new Hashtable());

            Assert.Equal("1001", SettingsManager.UserId);
            Assert.Equal("solo", SettingsManager.AppType);
            // After an install with a uid and no earlier settings, the program is expected to see
            // its next start as the first run.
            Assert.True(SettingsManager.IsFirstRun());
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(TestRegistry.RunKey))
            {
                // The Run value is the exe path followed by " -m", the argument App reads to start
                // hidden in the tray.
                Assert.Equal(Path.Combine(_exeFolder, "TalraTec.exe") + " -m", run.GetValue("TalraTec"));
            }
        }

        [Fact]
        public void InstallWithTokenWritesTeamsUserFromServer()
        {
            // The token is passed as is, so the e-mail and signature token asserted below must
            // come from the test server's reply for TOM2024.
            Installer("token", "TOM2024").Install(new Hashtable());

            Assert.Equal("teams", SettingsManager.AppType);
            Assert.Equal("tom.reed@teams.example.com", SettingsManager.UserEmail);
            Assert.Equal("tok-tom-7f3a", SettingsManager.SignatureToken);
            Assert.True(SettingsManager.IsFirstRun());
        }

        [Fact]
        public void InstallWithPortRewritesServerLink()
        {
            Installer("port", "9555").Install(new Hashtable());

            Assert.Contains("http://localhost:9555", File.ReadAllText(Path.Combine(_exeFolder, "AppSettings.config")));
        }

        [Fact]
        public void InstallMigratesEarlierSettings()
        {
            // Writes a settings file before Install, as an earlier install would have; Install
            // without a uid is then expected to keep user 1002 and not mark a first run.
            SettingsManager.InitSettingsFile("1002");
            Installer().Install(new Hashtable());

            Assert.Equal("1002", SettingsManager.UserId);
            Assert.False(SettingsManager.IsFirstRun());

            // A file in the legacy Documents place is moved to the current one.
            SettingsManager.InitSettingsFile("1001");
            // The legacy folder may not exist yet, so it is created before the file is moved into
            // it.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_legacySettingsFile)));
            File.Move(SettingsManager.SettingsFilePath, _legacySettingsFile);
            Installer().Install(new Hashtable());

            Assert.Equal("1001", SettingsManager.UserId);
            Assert.False(File.Exists(_legacySettingsFile));
        }

        [Fact]
        public void UninstallRemovesSoloSignaturesAndSettings()
        {
            Installer("uid", "1001").Install(new Hashtable());
            // Two of these names are expected to be signatures of user 1001 and to be removed;
            // Private.htm is not and must survive Uninstall.
            foreach (string name in new[] { "Anna Work", "Anna Short", "Private" })
            {
                File.WriteAllText(_signatureFolder + @"\" + name + ".htm", "<html />");
            }
            // A new host process reads the settings afresh.
            SettingsManager.InitSettingsParameters();

            // Uninstall gets no parameters; it has to work from the settings that Install wrote.
            Installer().Uninstall(new Hashtable());

            Assert.False(File.Exists(_signatureFolder + @"\Anna Work.htm"));
            Assert.False(File.Exists(_signatureFolder + @"\Anna Short.htm"));
            Assert.True(File.Exists(_signatureFolder + @"\Private.htm"));
            Assert.False(File.Exists(SettingsManager.SettingsFilePath));
        }

        [Fact]
        public void UninstallRemovesTeamSignature()
        {
            Installer("token", "TOM2024").Install(new Hashtable());
            File.WriteAllText(_signatureFolder + @"\Teams_Signature.htm", "<html />");
            SettingsManager.InitSettingsParameters();

            Installer().Uninstall(new Hashtable());

            Assert.False(File.Exists(_signatureFolder + @"\Teams_Signature.htm"));
            Assert.False(File.Exists(SettingsManager.SettingsFilePath));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(TestRegistry.RunKey))
            {
                // A null value shows that the Run entry written by Install was removed.
                Assert.Null(run.GetValue("TalraTec"));
            }
        }
    }
}
