using System.Linq;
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
            TestServer.Start();
        }

        [Fact]
        public async Task LogInByCodeForEachAccountType()
        {
            UserInfo solo = await WebApi.UserTokenAuthorize("ANNA4711");
            Assert.Equal("true", solo.Result);
            Assert.Equal("1001", solo.UserDetail.Uid);

            TeamsUserInfo teams = await WebApi.TeamsUserAuthorize("TOM2024");
            Assert.Equal("true", teams.Result);
            Assert.Equal("tom.reed@teams.example.com", teams.Email);
            Assert.Equal("tok-tom-7f3a", teams.Signature_Token);

            TeamsUserInfo one = await WebApi.TeamsOneUserAuthorize("one_OLA3030");
            Assert.Equal("true", one.Result);
            Assert.Equal("tok-ola-55d0", one.Signature_Token);
        }
    }
}
