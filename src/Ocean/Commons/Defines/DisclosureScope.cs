/*
 * Profile visibility held in AccountInfo.disclosure_scope: public, friends or private.
 */
namespace Ocean.Commons.Defines
{
    public enum DisclosureScope
    {
        Public,
        Friend,
        Private
    }
}
