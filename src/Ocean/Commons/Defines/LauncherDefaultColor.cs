/*
 * Holds the default background and font colors as CSS-style hex strings.
 */
namespace Ocean.Commons.Defines
{
    public static class LauncherDefaultColor
    {
        public static readonly string BackgroundColor = "#1E2A3A";
        public static readonly string FontColor = "#FFFFFF";
    }
}
