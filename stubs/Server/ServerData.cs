// Stand-in for the TalraTec server: the shape of its data file, data.json.
using System.Collections.Generic;

namespace TalraTec.Server
{
    public class ServerData
    {
        public List<SoloUser> SoloUsers { get; set; } = new List<SoloUser>();
        public List<TeamUser> TeamsUsers { get; set; } = new List<TeamUser>();
        public List<TeamUser> OneUsers { get; set; } = new List<TeamUser>();
        public List<string> ReinviteEmails { get; set; } = new List<string>();
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
    }

    public class SoloUser
    {
        public string Uid { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string LoginCode { get; set; }
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
        public List<SoloSignature> Signatures { get; set; } = new List<SoloSignature>();
    }

    public class SoloSignature
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Template { get; set; }
    }

    /// <summary>
    /// A teams or one user; a one user's login code keeps its "one_" prefix.
    /// </summary>
    public class TeamUser
    {
        public string LoginCode { get; set; }
        public string Email { get; set; }
        public string SignatureToken { get; set; }
        public bool Enabled { get; set; }
        public bool RewriteDefaults { get; set; }
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
        public string Template { get; set; }
    }
}
