/*
 * Provides the error code of content login-state responses, with None as the only value.
 */
namespace Ocean.Commons.Defines
{
    public enum BaseError
    {
        None
    }
}
