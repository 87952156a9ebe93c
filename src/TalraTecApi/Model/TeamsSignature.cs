namespace TalraTecApi.Model
{
    /// <summary>
    /// The team signature; IsEnable is the text "true" or "false".
    /// </summary>
    public class TeamsSignature
    {
        public string IsEnable { get; set; }
        public string Signature { get; set; }
        public bool IsNeedToRewriteDefaults { get; set; }
    }
}
