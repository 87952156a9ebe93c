namespace TalraTecApi.Model
{
    /// <summary>
    /// The newest program version and where to download it.
    /// </summary>
    public class VersionInfo
    {
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
    }
}
