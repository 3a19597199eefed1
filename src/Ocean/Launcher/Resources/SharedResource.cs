namespace Ocean.Launcher.Resources
{
    /// <summary>
    /// Marker of the shared string resources (IStringLocalizer&lt;SharedResource&gt;).
    /// </summary>
    public class SharedResource
    {
    }
}
