namespace TalraTecApi.Model
{
    /// <summary>
    /// The account behind a login.
    /// </summary>
    public class UserDetail
    {
        public string Uid { get; set; }
        public string Email { get; set; }
        public string Signature_Token { get; set; }
        public string Name { get; set; }
    }
}
