namespace TalraTecApi.Model
{
    /// <summary>
    /// Reply to a teams or one login; Result is the text "true" or "false".
    /// </summary>
    public class TeamsUserInfo
    {
        public string Result { get; set; }
        public string Email { get; set; }
        public string Signature_Token { get; set; }
    }
}
