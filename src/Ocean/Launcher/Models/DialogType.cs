namespace Ocean.Launcher.Models
{
    /// <summary>
    /// Kind of dialog. Dialogs that leave the type unset are OK/cancel confirmations (Confirm = 0).
    /// </summary>
    public enum DialogType
    {
        Confirm = 0,
        Alert,
        CheckBoxConfirm,
        Maintenance,
        DirectorySelect,
        SocialDelete,
        SocialInfo,
    }
}
