/*
 * Login outcomes: success, failed authentication, or a suspension with or without an end.
 */
namespace Ocean.Commons.Defines
{
    public enum LoginState
    {
        Success,
        AuthenticationFailure,
        SuspensionPenalty,
        SuspensionPenaltyIndefinitely
    }
}
