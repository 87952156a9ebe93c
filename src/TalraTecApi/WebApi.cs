/*
 * Each server call maps to a fixed path and a small anonymous object, and all of them go through
 * one PostAsync that joins the base address with the path, posts the object as JSON and parses the
 * reply into the call's model. The solo, teams/one and version calls differ only in path, body and
 * model. Every call except SearchUser(uid, url) reads the static URL at call time, so assigning
 * URL redirects all later calls.
 */
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalraTecApi.Model;

namespace TalraTecApi
{
    /// <summary>
    /// Client of the TalraTec server: each call posts a JSON body and reads the JSON reply into
    /// its model. An empty reply gives null; a failed connection throws.
    /// </summary>
    public static class WebApi
    {
        #region Properties

        /// <summary>
        /// Starts as ServerLink from TalraTec.exe's own config, found by this assembly's location,
        /// so the installer, loaded by another host, reaches the same server.
        /// </summary>
        public static string URL { get; set; } = ConfigurationManager.OpenExeConfiguration(typeof(WebApi).Assembly.Location).AppSettings.Settings["ServerLink"]?.Value;

        /// <summary>
        /// One HttpClient instance is shared by every call for the life of the process.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        #endregion

        #region Solo

        public static Task<UserInfo> SearchUser(string uid)
        {
            return SearchUser(uid, URL);
        }

        /// <summary>
        /// The address is passed in, so a caller can look up a user on a server other than the one
        /// in URL.
        /// </summary>
        public static Task<UserInfo> SearchUser(string uid, string url)
        {
            return PostAsync<UserInfo>(url, "/api/user/search", new { uid });
        }

        public static Task<SignatureRenderItem> RenderRequest(string id)
        {
            return PostAsync<SignatureRenderItem>(URL, "/api/signature/render", new { id });
        }

        public static Task<UserInfo> UserAuthorize(string email, string password)
        {
            return PostAsync<UserInfo>(URL, "/api/user/authorize", new { email, password });
        }

        public static Task<UserInfo> UserTokenAuthorize(string code)
        {
            return PostAsync<UserInfo>(URL, "/api/user/authorize/code", new { code });
        }

        #endregion

        #region Teams and one

        public static Task<TeamsUserInfo> TeamsUserAuthorize(string code)
        {
            return PostAsync<TeamsUserInfo>(URL, "/api/teams/authorize", new { code });
        }

        public static Task<TeamsUserInfo> TeamsOneUserAuthorize(string code)
        {
            return PostAsync<TeamsUserInfo>(URL, "/api/one/authorize", new { code });
        }

        public static Task<TeamsUserInfo> TeamsUserAuthorizeByInstall(string token)
        {
            return PostAsync<TeamsUserInfo>(URL, "/api/teams/authorize/install", new { token });
        }

        public static Task<TeamsSignature> GetTeamsSignature(string token)
        {
            return PostAsync<TeamsSignature>(URL, "/api/teams/signature", new { token });
        }

        public static Task<TeamsSignature> GetTeamsOneSignature(string token)
        {
            return PostAsync<TeamsSignature>(URL, "/api/one/signature", new { token });
        }

        public static Task<UserReinvite> TeamsReinvite(string email)
        {
            return PostAsync<UserReinvite>(URL, "/api/teams/reinvite", new { email });
        }

        #endregion

        #region Version

        public static Task<VersionInfo> GetVersion()
        {
            // The version call has no parameters but still posts a body, the empty JSON object {}.
            return PostAsync<VersionInfo>(URL, "/api/version", new { });
        }

        #endregion

        #region Private Methods

        private static async Task<T> PostAsync<T>(string url, string path, object body)
        {
            // Property names of the anonymous object become the JSON keys, so new { email,
            // password } is sent as {"email":...,"password":...}.
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = await Client.PostAsync(url.TrimEnd('/') + path, content))
            {
                // The reply is parsed whatever its status code; an empty body, such as an empty
                // 404, parses to null.
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }

        #endregion
    }
}
