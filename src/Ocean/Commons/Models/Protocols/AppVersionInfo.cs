namespace Ocean.Commons.Models.Protocols
{
    /// <summary>Answer of /api/app/version: the served launcher version and its download.</summary>
    public class AppVersionInfo
    {
        public string version { get; set; }
        public string sha256 { get; set; }
        public string url { get; set; }
    }
}
