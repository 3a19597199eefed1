/*
 * Lists the hub names, with general as the only one defined.
 */
namespace Ocean.Commons.Defines
{
    public enum HubType
    {
        general
    }
}
