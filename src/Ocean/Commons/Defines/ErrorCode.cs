namespace Ocean.Commons.Defines
{
    /// <summary>API error codes; a name is the suffix of its resource key (e_error_code_Error ...).</summary>
    public enum ErrorCode
    {
        Error,
        LoginFailed,
        Maintenance,
        NotPlayableVersion,
        SocialMaintenance,
        InvalidContentGroupKey,
        NoValidContent,
        FraudAccess,
        InvalidSession,
        NotMatchLoginAuthCode,
        ExpiredLoginAuthCode,
        CountOverLoginAuthCode,
        SendMailFailed,
        AccountNameOverLimit,
        AccountCommentOverLimit
    }
}
