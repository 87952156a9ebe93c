using System.Collections.Generic;

namespace TalraTecApi.Model
{
    /// <summary>
    /// Reply to a solo login or user search; Result is the text "true" or "false", and Error or
    /// ErrorMessage tells why it failed. Signatures are keyed by their id.
    /// </summary>
    public class UserInfo
    {
        public string UserId { get; set; }
        public UserDetail UserDetail { get; set; }
        public string Result { get; set; }
        public string Error { get; set; }
        public string ErrorMessage { get; set; }
        public Dictionary<string, Signature> Signatures { get; set; }
    }
}
