namespace Ocean.Launcher.Views
{
    /// <summary>
    /// Model of Init/Index.
    /// </summary>
    public class InitModel
    {
    }
}
