using Ocean.Launcher.Models;

namespace Ocean.Launcher.ViewModels
{
    /// <summary>
    /// Model of the shared layout: header colours and the window the page is in.
    /// </summary>
    public class BaseLayoutModel
    {
        public string HeaderBackGroundColor { get; set; }
        public string HeaderFontColor { get; set; }
        public WindowType window { get; set; }
    }
}
