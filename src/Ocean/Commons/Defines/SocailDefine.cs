/*
 * Holds social constants, such as the "all" value that selects every friend type.
 */
namespace Ocean.Commons.Defines
{
    public static class SocailDefine
    {
        public const string FriendTypeAll = "all";
    }
}
