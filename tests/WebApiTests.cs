/*
 * Checks WebApi's static calls against the test server's data file. The calls cover code login for
 * each account type, email-and-password login, user search and rendering, team signatures,
 * reinvites, the version lookup and a failed connection. Most replies report Result as the strings
 * "true" or "false", while TeamsReinvite's Result is a bool.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TalraTecApi;
using TalraTecApi.Model;
using Xunit;

namespace TalraTec.Tests
{
    public class WebApiTests
    {
        public WebApiTests()
        {
            // Every test instance points WebApi.URL at the single shared server.
            TestServer.Start();
        }

        [Fact]
        public async Task LogInByCodeForEachAccountType()
        {
            // ANNA4711 is a solo code whose user id is 1001, the same id searched later.
            UserInfo solo = await WebApi.UserTokenAuthorize("ANNA4711");
            Assert.Equal("true", solo.Result);
            Assert.Equal("1001", solo.UserDetail.Uid);

            // The token returned here is the one GetTeamsSignature is queried with below.
            TeamsUserInfo teams = await WebApi.TeamsUserAuthorize("TOM2024");
            Assert.Equal("true", teams.Result);
            Assert.Equal("tom.reed@teams.example.com", teams.Email);
            Assert.Equal("tok-tom-7f3a", teams.Signature_Token);

            // The code is sent with its "one_" prefix, unlike the teams code.
            TeamsUserInfo one = await WebApi.TeamsOneUserAuthorize("one_OLA3030");
            Assert.Equal("true", one.Result);
            Assert.Equal("tok-ola-55d0", one.Signature_Token);
        }

        [Fact]
        public async Task WrongCodeIsRefused()
        {
            UserInfo solo = await WebApi.UserTokenAuthorize("NOPE");
            // A failed code login puts its text in ErrorMessage, while the password login below
            // uses Error.
            Assert.Equal("false", solo.Result);
            Assert.False(string.IsNullOrEmpty(solo.ErrorMessage));

            Assert.Equal("false", (await WebApi.TeamsUserAuthorize("NOPE")).Result);
            // The one code keeps its prefix, so the code without it is unknown.
            Assert.Equal("false", (await WebApi.TeamsOneUserAuthorize("OLA3030")).Result);
        }

        [Fact]
        public async Task LogInByEMailAndPassword()
        {
            UserInfo user = await WebApi.UserAuthorize("ben.hart@example.com", "ben-pass");
            Assert.Equal("true", user.Result);
            Assert.Equal("1002", user.UserDetail.Uid);

            // Ben's address with Anna's password must fail.
            UserInfo wrong = await WebApi.UserAuthorize("ben.hart@example.com", "anna-pass");
            Assert.Equal("false", wrong.Result);
            Assert.False(string.IsNullOrEmpty(wrong.Error));
        }

        [Fact]
        public async Task SoloSignaturesAreSearchedAndRendered()
        {
            UserInfo user = await WebApi.SearchUser("1001");

            Assert.Equal("true", user.Result);
            // Titles are sorted before comparing, so the order of the Signatures dictionary does
            // not matter.
            Assert.Equal(new[] { "Anna Short", "Anna Work" }, user.Signatures.Values.Select(s => s.Title).OrderBy(t => t));
            foreach (Signature signature in user.Signatures.Values)
            {
                // Each listed id must render, with the same title and the owner's name and phone
                // in the HTML.
                SignatureRenderItem rendered = await WebApi.RenderRequest(signature.Id);
                Assert.Equal(signature.Title, rendered.Title);
                Assert.Contains("Anna Berg", rendered.Html);
                Assert.Contains("+1 555 0101", rendered.Html);
            }
        }

        [Fact]
        public async Task UnknownUserOrSignatureIsRefused()
        {
            UserInfo user = await WebApi.SearchUser("9999");
            Assert.Equal("false", user.Result);
            Assert.False(string.IsNullOrEmpty(user.Error));

            // An unknown signature id yields null rather than an exception.
            Assert.Null(await WebApi.RenderRequest("9999"));
        }

        [Fact]
        public async Task TeamSignatureOfEnabledAndDisabledUser()
        {
            TeamsSignature teams = await WebApi.GetTeamsSignature("tok-tom-7f3a");
            Assert.Equal("true", teams.IsEnable);
            Assert.Contains("Tom Reed", teams.Signature);

            TeamsSignature one = await WebApi.GetTeamsOneSignature("tok-ola-55d0");
            Assert.Equal("true", one.IsEnable);
            Assert.Contains("Ola Nyman", one.Signature);
            // Only the one-type reply is checked for this rewrite flag.
            Assert.True(one.IsNeedToRewriteDefaults);

            // Eve's token belongs to a disabled user, so IsEnable is "false".
            Assert.Equal("false", (await WebApi.GetTeamsSignature("tok-eve-91c2")).IsEnable);
        }

        [Fact]
        public async Task AnotherCodeOnlyForKnownEMail()
        {
            Assert.True((await WebApi.TeamsReinvite("tom.reed@teams.example.com")).Result);
            Assert.False((await WebApi.TeamsReinvite("nobody@example.com")).Result);
        }

        [Fact]
        public async Task VersionComesFromServer()
        {
            VersionInfo version = await WebApi.GetVersion();

            Assert.Equal("1.1.0.0", version.Version);
            // Only the file name is checked, because the rest of the download URL is not asserted.
            Assert.EndsWith("TalraTecSetup.msi", version.DownloadUrl);
        }

        [Fact]
        public async Task FailedConnectionThrows()
        {
            // The second argument overrides WebApi.URL for this call. Nothing answers on port 1,
            // and ThrowsAnyAsync also accepts subclasses of HttpRequestException.
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => WebApi.SearchUser("1001", "http://localhost:1"));
        }
    }
}
