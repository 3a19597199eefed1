/*
 * Outcome codes for content operations, where None is zero and therefore the default.
 */
namespace Ocean.Commons.Defines
{
    public enum ContentsOperationErrorCode
    {
        None,
        PlayNotFound,
        FailedRequest,
        FailedPlay
    }
}
