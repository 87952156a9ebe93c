namespace TalraTecApi.Model
{
    /// <summary>
    /// A signature rendered by the server for its user.
    /// </summary>
    public class SignatureRenderItem
    {
        public string Title { get; set; }
        public string Html { get; set; }
    }
}
