namespace Ocean.Launcher.Models
{
    public class SelectDirectoryInfo
    {
        public string directory { get; set; }
        /// <summary>
        /// Free space of the folder's drive; null when it could not be read.
        /// </summary>
        public string drive_volume { get; set; }
    }
}
