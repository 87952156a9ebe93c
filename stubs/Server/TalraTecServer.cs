// Stand-in for the TalraTec server, which can't be had here. An HttpListener that answers the
// program's WebApi calls (POST, JSON body) with replies computed from its data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalraTec.Server
{
    public class TalraTecServer : IDisposable
    {
        private readonly ServerData _data;
        private readonly HttpListener _listener = new HttpListener();

        public TalraTecServer(string dataFilePath, int port)
        {
            _data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(dataFilePath));
            _listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            object reply;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject request = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                reply = Route(context.Request.Url.AbsolutePath, request);
                context.Response.StatusCode = reply == null ? 404 : 200;
            }
            catch (JsonException)
            {
                reply = null;
                context.Response.StatusCode = 400;
            }
            byte[] bytes = reply == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The reply to one call, or null (an empty 404) for an unknown route, signature or token.
        /// </summary>
        private object Route(string path, JObject request)
        {
            switch (path)
            {
                case "/api/user/search":
                    return SoloReply(_data.SoloUsers.FirstOrDefault(u => u.Uid == (string)request["uid"]), "Unknown user id", true);
                case "/api/user/authorize":
                    return SoloReply(_data.SoloUsers.FirstOrDefault(u => u.Email == (string)request["email"] && u.Password == (string)request["password"]), "Wrong e-mail or password", false);
                case "/api/user/authorize/code":
                    return SoloReply(_data.SoloUsers.FirstOrDefault(u => u.LoginCode == (string)request["code"]), "Unknown login code", false);
                case "/api/signature/render":
                    return Render((string)request["id"]);
                case "/api/teams/authorize":
                    return TeamReply(_data.TeamsUsers.FirstOrDefault(u => u.LoginCode == (string)request["code"]));
                case "/api/teams/authorize/install":
                    return TeamReply(_data.TeamsUsers.FirstOrDefault(u => u.LoginCode == (string)request["token"]));
                case "/api/one/authorize":
                    return TeamReply(_data.OneUsers.FirstOrDefault(u => u.LoginCode == (string)request["code"]));
                case "/api/teams/signature":
                    return TeamSignature(_data.TeamsUsers.FirstOrDefault(u => u.SignatureToken == (string)request["token"]));
                case "/api/one/signature":
                    return TeamSignature(_data.OneUsers.FirstOrDefault(u => u.SignatureToken == (string)request["token"]));
                case "/api/teams/reinvite":
                    return new { Result = _data.ReinviteEmails.Contains((string)request["email"], StringComparer.OrdinalIgnoreCase) };
                case "/api/version":
                    return new { _data.Version, _data.DownloadUrl };
                default:
                    return null;
            }
        }

        private static object SoloReply(SoloUser user, string reason, bool withSignatures)
        {
            if (user == null)
                return new { Result = "false", Error = reason, ErrorMessage = reason };
            string name;
            user.Fields.TryGetValue("Name", out name);
            return new
            {
                Result = "true",
                UserId = user.Uid,
                UserDetail = new { user.Uid, user.Email, Name = name },
                Signatures = withSignatures ? user.Signatures.ToDictionary(s => s.Id, s => new { s.Id, s.Title }) : null
            };
        }

        private object Render(string id)
        {
            foreach (SoloUser user in _data.SoloUsers)
            {
                SoloSignature signature = user.Signatures.FirstOrDefault(s => s.Id == id);
                if (signature != null)
                    return new { signature.Title, Html = Fill(signature.Template, user.Fields) };
            }
            return null;
        }

        private static object TeamReply(TeamUser user)
        {
            if (user == null)
                return new { Result = "false", Error = "Unknown login code" };
            return new { Result = "true", user.Email, Signature_Token = user.SignatureToken };
        }

        private static object TeamSignature(TeamUser user)
        {
            if (user == null)
                return null;
            if (!user.Enabled)
                return new { IsEnable = "false", Signature = "", IsNeedToRewriteDefaults = false };
            return new { IsEnable = "true", Signature = Fill(user.Template, user.Fields), IsNeedToRewriteDefaults = user.RewriteDefaults };
        }

        /// <summary>
        /// Replaces each {{Field}} in the template with the user's HTML-encoded value.
        /// </summary>
        private static string Fill(string template, Dictionary<string, string> fields)
        {
            foreach (KeyValuePair<string, string> field in fields)
            {
                template = template.Replace("{{" + field.Key + "}}", WebUtility.HtmlEncode(field.Value));
            }
            return template;
        }
    }
}
