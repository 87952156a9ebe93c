/*
 * Runs RegistryManager against the mail-account registry keys set up by the TestRegistry fixture,
 * which IClassFixture shares across all tests in this class. Accounts 00000002 and 00000004 are
 * the ones that carry the two e-mail addresses; 00000003 is expected to get no signature.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace TalraTec.Tests
{
    public class RegistryManagerTests : IClassFixture<TestRegistry>
    {
        [Fact]
        public async Task DefaultSignatureForEveryMailAccount()
        {
            var users = await RegistryManager.GetOfficeUsers();
            Assert.Equal(new[] { "anna.berg@example.com", "ben.hart@example.com" }, users.Values.OrderBy(v => v));
            // The account list read from the server is expected to hold the same addresses as the
            // one read locally, compared after sorting.
            Assert.Equal(users.Values.OrderBy(v => v), (await RegistryManager.GetOfficeUsersFromServer()).OrderBy(v => v));
            Assert.Empty(await RegistryManager.GetUserEmails());

            await RegistryManager.SetDefaultSignatures(users.Keys.ToList(), "Anna Work");

            foreach (string account in new[] { "00000002", "00000004" })
            {
                Assert.Equal("Anna Work", TestRegistry.Value(account, "New Signature"));
                Assert.Equal("Anna Work", TestRegistry.Value(account, "Reply-Forward Signature"));
            }
            Assert.Null(TestRegistry.Value("00000003", "New Signature"));
        }

        [Fact]
        public async Task DefaultSignatureForOneMailAccount()
        {
            // Only the named account is expected to change: 00000002 keeps whatever value it had.
            await RegistryManager.SetSignatureForUser("00000004", "Ben Reply");

            Assert.Equal("Ben Reply", TestRegistry.Value("00000004", "New Signature"));
            Assert.Equal("Ben Reply", TestRegistry.Value("00000004", "Reply-Forward Signature"));
            Assert.NotEqual("Ben Reply", TestRegistry.Value("00000002", "New Signature"));
        }

        [Fact]
        public void StartWithWindowsOnAndOff()
        {
            // Turning startup on and then off again leaves the Run entry as the other tests expect
            // to find it.
            RegistryManager.SetStartupValue(true);
            Assert.True(RegistryManager.IsStartup());

            RegistryManager.SetStartupValue(false);
            Assert.False(RegistryManager.IsStartup());
        }
    }
}
