using System;
using System.Threading.Tasks;
using ElectronNET.API;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Ocean.Commons.Client;
using Ocean.Launcher.Libraries;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    /// <summary>
    /// Base of the launcher's controllers: the helpers, UI events and the common error handling.
    /// </summary>
    public abstract class OceanController<T> : Controller
    {
        protected IStringLocalizer _localizer;
        protected IUserSettingDataHelper _userSettingDataHelper;
        protected IWindowControlHelper _windowControlHelper;
        protected IProtocolRequester _protocolRequester;
        protected IBridgeServiceCommunicator _pipe;
        protected ILogger<T> _logger;
        protected ISocialDataHelper _socialDataHelper;
        protected IAppHelper _appHelper;
        /// <summary>
        /// Prefix of the resource key of an error code (e_error_code_&lt;code&gt;).
        /// </summary>
        protected string _default_error_prefix = "e_error_code_";

        protected OceanController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, ILogger<T> logger, IAppHelper appHelper)
        {
            _localizer = localizer.WithCulture(usHelper.GetCultureInfo());
            _userSettingDataHelper = usHelper;
            _windowControlHelper = wHelper;
            _logger = logger;
            _appHelper = appHelper;
        }

        protected OceanController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, IProtocolRequester pReq, IBridgeServiceCommunicator pipe, ILogger<T> logger, ISocialDataHelper social, IAppHelper appHelper)
            : this(localizer, usHelper, wHelper, logger, appHelper)
        {
            _protocolRequester = pReq;
            _pipe = pipe;
            _socialDataHelper = social;
        }

        /// <summary>
        /// Handles an IPC message of the renderer. The channel's earlier handlers are removed first,
        /// so a page loaded again does not pile them up.
        /// </summary>
        protected void OnUiEvent(string channel, Action<object> handler)
        {
            Electron.IpcMain.RemoveAllListeners(channel);
            Electron.IpcMain.On(channel, handler);
        }

        protected void OutputErrorException(string tag, Exception e, bool isCheckErrorCount = false)
        {
            _logger.LogError(e, "[" + tag + " Error]");
        }

        /// <summary>
        /// false = the common handler took over (dialog/quit); the caller shows nothing more.
        /// </summary>
        protected Task<bool> CommonCheckApiExceptionAsync(ApiException e)
        {
            return _appHelper.CommonCheckApiException(e);
        }

        /// <summary>
        /// false = the common handler took over (dialog/quit); the caller shows nothing more.
        /// </summary>
        protected Task<bool> CommonCheckBsExceptionAsync(BsException e)
        {
            return _appHelper.CommonCheckBsExceptionAsync(e);
        }

        /// <summary>
        /// Text of an error: key is a resource key or an error code (e_error_code_&lt;key&gt;);
        /// defaultKey when neither exists.
        /// </summary>
        protected string GetErrorMsg(string key, object[] args = null, string defaultKey = null)
        {
            LocalizedString msg = Localize(key, args);
            if (msg.ResourceNotFound)
            {
                msg = Localize(_default_error_prefix + key, args);
            }
            if (msg.ResourceNotFound && defaultKey != null)
            {
                msg = Localize(defaultKey, args);
            }
            return msg;
        }

        private LocalizedString Localize(string key, object[] args)
        {
            return args == null ? _localizer[key] : _localizer[key, args];
        }
    }
}
