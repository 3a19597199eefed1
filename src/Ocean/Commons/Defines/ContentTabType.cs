/*
 * Defines the tab kind of ContentTabResponseModel.TabInfo, with Game as the only value.
 */
namespace Ocean.Commons.Defines
{
    public enum ContentTabType
    {
        Game
    }
}
