/*
 * Exercises the static SettingsManager through its settings file. InitSettingsFile writes a fresh
 * file, the property setters change values that must survive a reload through
 * InitSettingsParameters, and a hand-written file that lacks a signature name is given a default.
 * Each test calls InitSettingsFile first because the manager's state is static and shared between
 * tests.
 */
using System.IO;
using TalraTec.Helpers;
using Xunit;

namespace TalraTec.Tests
{
    public class SettingsManagerTests
    {
        [Fact]
        public void FirstRunIsTurnedOff()
        {
            // With no arguments the new file starts in the first-run state, which the next assert
            // expects.
            SettingsManager.InitSettingsFile();

            Assert.True(SettingsManager.IsFirstRun());
            // Clearing the flag must be visible to IsFirstRun right away, with no reload.
            SettingsManager.DisableFirstRunKey();
            Assert.False(SettingsManager.IsFirstRun());
        }

        [Fact]
        public void EveryValueIsWrittenAndReadBack()
        {
            // The arguments are the user id, account type, signature token and email. The id is
            // left empty here so that the type "teams" is kept.
            SettingsManager.InitSettingsFile("", "teams", "tok-1", "a@example.com");
            Assert.Equal("teams", SettingsManager.AppType);
            Assert.Equal("tok-1", SettingsManager.SignatureToken);
            Assert.Equal("a@example.com", SettingsManager.UserEmail);

            SettingsManager.UserId = "42";
            SettingsManager.UserEmail = "b@example.com";
            SettingsManager.AppType = "one";
            SettingsManager.SignatureToken = "tok-2";
            SettingsManager.URL = "http://localhost:1234";
            SettingsManager.SignatureName = "Sales Team";

            // This is checked before any reload, so the setter must also update the in-memory
            // SettingsParameters dictionary.
            Assert.Equal("Sales Team", SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName]);
            // Rereading the file shows that each setter wrote its value to disk and did not only
            // cache it.
            SettingsManager.InitSettingsParameters();
            Assert.Equal("42", SettingsManager.SettingsParameters[SettingsManager.Attributes.Uid]);
            Assert.Equal("b@example.com", SettingsManager.SettingsParameters[SettingsManager.Attributes.Email]);
            Assert.Equal("one", SettingsManager.SettingsParameters[SettingsManager.Attributes.Type]);
            Assert.Equal("tok-2", SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureToken]);
            Assert.Equal("Sales Team", SettingsManager.SignatureName);
            Assert.Equal("http://localhost:1234", SettingsManager.URL);

            // A user id always makes the account solo.
            SettingsManager.InitSettingsFile("7", "teams");
            // Here "7" is passed as the user id, so the requested type "teams" is overridden.
            Assert.Equal("solo", SettingsManager.AppType);
        }

        [Fact]
        public void MissingSignatureNameIsAdded()
        {
            SettingsManager.InitSettingsFile();
            // Overwrites the file with a user element that has no signaturename attribute, for a
            // teams account.
            File.WriteAllText(SettingsManager.SettingsFilePath,
                "<TalraTec><app firstrun=\"false\" type=\"teams\" /><user uid=\"\" email=\"a@example.com\" signaturetoken=\"tok\" /></TalraTec>");

            SettingsManager.InitSettingsParameters();

            // The default filled in for a teams account is "Teams Signature". The property returns
            // the same value on the next line.
            Assert.Equal("Teams Signature", SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName]);
            Assert.Equal("Teams Signature", SettingsManager.SignatureName);
        }
    }
}
