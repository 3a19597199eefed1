namespace Ocean.Launcher.Models
{
    /// <summary>
    /// Model of the Dialog views: the pending dialog.
    /// </summary>
    public class DialogModel
    {
        public DialogDisplayInfo displayInfo { get; set; }
    }
}
