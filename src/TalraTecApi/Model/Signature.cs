namespace TalraTecApi.Model
{
    /// <summary>
    /// One of a solo user's signatures on the server.
    /// </summary>
    public class Signature
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
