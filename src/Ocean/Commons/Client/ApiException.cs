/*
 * Carries an API failure's HTTP status, its error code and optional maintenance and version
 * details. InstallManager throws it with both detail objects set to null, so readers must allow
 * for null there.
 */
using System;
using System.Net;
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;

namespace Ocean.Commons.Client
{
    /// <summary>An API error; Message is the error code's name (resource key suffix).</summary>
    public class ApiException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public ErrorCode ErrorCode { get; }
        public MaintenanceInfo MaintenanceInfo { get; }
        public AppVersionInfo AppVersionInfo { get; }

        public ApiException(HttpStatusCode statusCode, ErrorCode errorCode, MaintenanceInfo maintenanceInfo, AppVersionInfo appVersionInfo)
            : base(errorCode.ToString())
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
            MaintenanceInfo = maintenanceInfo;
            AppVersionInfo = appVersionInfo;
        }
    }
}
