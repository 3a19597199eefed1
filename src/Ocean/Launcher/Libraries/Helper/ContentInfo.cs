namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// A content as the launcher keeps it for the signed-in account: the item of the content list
    /// (IUserSettingDataHelper.SetContentList stores them; GetContentInfo returns them).
    /// </summary>
    public class ContentInfo : Ocean.Commons.Models.Protocols.ContentInfo
    {
    }
}
