/*
 * Content login method from ContentInfo and tab responses, where None is the default.
 */
namespace Ocean.Commons.Defines
{
    public enum LoginType
    {
        None,
        SSO,
        V2,
        V3
    }
}
