/*
 * Drives SignaturesUpdateService against the shared test server and checks the files it leaves in
 * the Microsoft\Signatures folder under roaming app data. A signature is saved as its title plus
 * ".htm", holding the HTML that WebApi renders. A title that climbs out of the folder is refused,
 * RemoveTeamsSignature deletes Teams_Signature.htm, and constructing a service opens an update
 * listener on port 37821.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TalraTec.Helpers;
using TalraTec.Services;
using TalraTecApi;
using TalraTecApi.Model;
using Xunit;

namespace TalraTec.Tests
{
    public class SignaturesUpdateServiceTests
    {
        /// <summary>
        /// Paths below are joined with backslashes onto this expanded folder, so the tests assume
        /// Windows.
        /// </summary>
        private readonly string _signatureFolder = Environment.ExpandEnvironmentVariables(@"%appdata%\Microsoft\Signatures");

        public SignaturesUpdateServiceTests()
        {
            // xUnit builds a new instance for every test. The Lazy inside TestServer hosts the
            // server only once, and this call points WebApi.URL at it.
            TestServer.Start();
        }

        [Fact]
        public async Task ImportOneSignature()
        {
            // The saved file must match byte for byte what the server renders for id "12".
            await new SignaturesUpdateService().UpdateSignature(new Signature { Id = "12", Title = "Anna Short" });

            Assert.Equal((await WebApi.RenderRequest("12")).Html, File.ReadAllText(_signatureFolder + @"\Anna Short.htm"));
        }

        [Fact]
        public async Task TitleThatLeavesTheFolderIsRefused()
        {
            var service = new SignaturesUpdateService();

            // The title "..\Escaped" would resolve to the Signatures folder's parent, so the
            // service must throw instead of writing there.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.UpdateSignature(new Signature { Id = "11", Title = @"..\Escaped" }));
            // The refusal has to come before any write, or this file would exist.
            Assert.False(File.Exists(_signatureFolder + @"\..\Escaped.htm"));
        }

        [Fact]
        public async Task RenamedTeamSignatureOldFileIsRemoved()
        {
            // Uses Tom's teams token and email from the server's data file.
            SettingsManager.InitSettingsFile("", "teams", "tok-tom-7f3a", "tom.reed@teams.example.com");
            SettingsManager.InitSettingsParameters();
            Directory.CreateDirectory(_signatureFolder);
            // Creates the file that RemoveTeamsSignature is expected to delete.
            File.WriteAllText(_signatureFolder + @"\Teams_Signature.htm", "<html />");

            await new SignaturesUpdateService().RemoveTeamsSignature();
            SettingsManager.SignatureName = "Sales Team";

            Assert.False(File.Exists(_signatureFolder + @"\Teams_Signature.htm"));
            Assert.Equal("Sales Team", SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName]);
        }

        [Fact]
        public async Task UpdateListenerAnswersAndAServiceWithoutItStops()
        {
            // The instance is discarded; only the listener it starts is needed.
            new SignaturesUpdateService();
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("http://localhost:37821/")).StatusCode);
            }

            // The port is already taken by an earlier service, so this one has no listener thread.
            var second = new SignaturesUpdateService();
            // RunService and StopService must not throw on a service whose listener never started.
            second.RunService();
            second.StopService();
        }
    }
}
