/*
 * Serves the error pages. Index logs the exception recorded by the exception handler middleware,
 * reports its message and stack trace with the account id to the API server as a client-side
 * error, then renders the error view. IframeError renders a separate error view for use inside
 * iframes and does no reporting.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    using RebootException = Ocean.Launcher.Libraries.Exceptions.ReloadListException;

    /// <summary>
    /// エラーページ処理
    /// </summary>
    public class ErrorController : OceanController<ErrorController>
    {
        Ocean.Commons.Client.ILoginUserDataHelper _loginHelper;
        public ErrorController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, ILogger<ErrorController> logger, IAppHelper appHelper, Ocean.Commons.Client.IProtocolRequester protocolRequester, Ocean.Commons.Client.ILoginUserDataHelper loginHelper)
            : base(localizer, usHelper, wHelper, logger, appHelper)
        {
            _logger = logger;
            _loginHelper = loginHelper;
            _protocolRequester = protocolRequester;
        }

        public async Task<IActionResult> Index()
        {
            try
            {
                // If the exception handler feature is absent, reading its Error throws inside this
                // try, and the catch below logs it. Reporting is then skipped, but the page still
                // renders.
                IExceptionHandlerFeature exceptionHandlerFeature = HttpContext.Features.Get<IExceptionHandlerFeature>();
                int statusCode = HttpContext.Response.StatusCode;
                _logger.LogError("[ErrorController Index] status: " + statusCode + " message: " + exceptionHandlerFeature.Error.Message + "\nstacktrace:" + exceptionHandlerFeature.Error.StackTrace);

                var req = new Ocean.Commons.Models.Protocols.SetStackTraceRequestModel()
                {
                    stack_trace = exceptionHandlerFeature.Error.StackTrace,
                    message = exceptionHandlerFeature.Error.Message,
                    system_type = Ocean.Commons.Defines.SystemType.Client,
                    acc_id = _loginHelper.GetAccId()
                };
                // Reporting failures are only logged; the error view is returned whether or not
                // this request succeeds.
                await _protocolRequester.Request<Ocean.Commons.Models.Protocols.SetStackTraceRequestModel, Ocean.Commons.Models.Protocols.SetStackTraceResponseModel>("api/error/stacktrace", req);
            }
            catch(Ocean.Commons.Client.ApiException apiEx)
            {
                _logger.LogError(apiEx, "[ErrorController Api Error]");
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "[ErrorController Error]");
            }
            return View();
        }

        /// <summary>
        /// iframeで使用するエラーページ
        /// </summary>
        /// <returns></returns>
        public IActionResult IframeError()
        {
            // No logging or reporting happens on this path.
            return View();
        }
    }
}
