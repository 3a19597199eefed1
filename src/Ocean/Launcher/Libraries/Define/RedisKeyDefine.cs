/*
 * Central catalogue of Redis key names and key templates, grouped by feature area. Templates with
 * {0} or {1} are composite format strings that callers fill with string.Format-style substitution,
 * while those without placeholders name one key shared by all callers. Every field is static
 * readonly, so values are fixed once the type initializes.
 */
using System;

namespace Ocean.Launcher.Libraries.Define
{
    public class RedisKeyDefine
    {
        #region ContentList

        /// <summary>
        /// Formatting with 42 gives "content-list-42", so each distinct argument gets its own
        /// entry.
        /// </summary>
        public static readonly string ContentListCacheName = "content-list-{0}";
        #endregion

        #region User

        public static readonly string LoginCachePrefix              = "ocean-login-state-{0}";
        public static readonly string LoginDevicePrefix             = "ocean-login-device-{0}";
        public static readonly string AccountInfoCachePrefix        = "ocean-account-info-{0}";
        public static readonly string AccountContentConfigCachePrefix = "ocean-account-content-config-{0}";
        /// <summary>
        /// Takes two arguments in order, for example ("7", "s") gives "user-account_avatar-7-s";
        /// swapping them produces a different key.
        /// </summary>
        public static readonly string UserAvatarCachePrefix         = "user-account_avatar-{0}-{1}";

        public static readonly string ContentExecuteInfoCachePrefix = "content-execute-info-{0}";
        public static readonly string ContentExecuteAuthCachePrefix = "content-execute-auth-{0}";

        /// <summary>
        /// This template is a textual prefix of ContentLoginAuthInfoPrefix, so an argument of
        /// "auth-5" here yields the same key as "5" there.
        /// </summary>
        public static readonly string ContentLoginInfoPrefix        = "content-login-{0}";
        public static readonly string ContentLoginAuthInfoPrefix    = "content-login-auth-{0}";

        public static readonly string TryContentLoginBNID           = "try-content-login-{0}";

        /// <summary>
        /// Two placeholders; the access and refresh templates differ only in their leading word, so
        /// the same argument pair maps to two separate keys.
        /// </summary>
        public static readonly string PublicAccessTokenPrefix       = "access-token-{0}-{1}";
        public static readonly string PublicRefreshTokenPrefix      = "refresh-token-{0}-{1}";
        public static readonly string SessionTokenKeyPrefix         = "session-token-{0}";
        public static readonly string SessionAccidKeyPrefix         = "session-accid-{0}";

        public static readonly string DebugBNIDAuthCode         = "debug-bnid-auth-code-{0}";
        public static readonly string DebugBNIDAccessCode       = "debug-bnid-access-code-{0}";
        #endregion

        /// <summary>
        /// Update Game Progress
        /// </summary>
        public static readonly string UpdateGameProgressCachePrefix = "update-game-progress-{0}"; 

        public static readonly string PublicIndividualAccessTokenKey     = "ocean-individual-access-token-{0}";
        public static readonly string PublicIndividualRefreshTokenKey    = "ocean-individual-refresh-token-{0}";

        public static readonly string OceanAccessTokenCacheKey           = "ocean-accesstoken-{0}";

        public static readonly string TempHoldBNIDAccessTokenKey         = "tmp-bnid-accesstoken-{0}";

        #region Forum

        public static readonly string ExpageLoginPrefix = "forum-login-info-{0}";
        #endregion

        #region Auth

        public static readonly string ZendaraAuthInfoPrefix = "bnid-authnication-info-{0}";
        #endregion

        #region Launcher

        /// <summary>
        /// Has no placeholder, so formatting it returns the text unchanged and any arguments are
        /// ignored.
        /// </summary>
        public static readonly string AvatarChacheKey = "avatar-chache";
        public static readonly string MaintenanceNotices = "maintenance-state-list";
        public static readonly string IsMaintenance = "is-maintenance";
        public static readonly string IsSkipMailAuth = "is-skip-mail-auth";
        public static readonly string IsChatMaintenance = "is-chat-maintenance";
        /// <summary>
        /// Unlike the other flags in this region, this one is keyed per argument, giving one cached
        /// flag per value.
        /// </summary>
        public static readonly string IsVersionDiffCached = "is-version-diff-cached-{0}";

        public static readonly string EnvironmentVersion = "version-environment-{0}";
        /// <summary>
        /// Redis keys are case-sensitive, so the capital L here is part of the key and must match
        /// exactly.
        /// </summary>
        public static readonly string LauncherStorage = "Launcher-Storage-{0}";

        public static readonly string ContentGroupHashKey = "ocean-contentgroup-hash";

        /// <summary>
        /// {0} contentId
        /// </summary>
        public static readonly string ContentVersionCacheState = "ocean-content-version-cache-{0}";
        #endregion

        #region NotificationSlack
        /// <summary>
        /// One counter key per filled value, so separate values are counted apart.
        /// </summary>
        public static readonly string StacktraceThrowSlackCounter = "stacktrace-systemtype-{0}";
        #endregion

        #region Toast
        /// <summary>
        /// A single fixed key, so every caller reads and overwrites the same entry.
        /// </summary>
        public static readonly string CurrentToastCacheState = "ocean-current-toast-cache";
        #endregion

    }
}
