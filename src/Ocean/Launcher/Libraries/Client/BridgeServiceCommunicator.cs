/*
 * Talks to a local background service over a named pipe in two ways. Connect starts an endless
 * background loop that holds one long-lived listening connection, passes pushed messages to
 * callbacks and reconnects after any drop. SendLauncherAction opens a fresh connection for each
 * request, writes one PipeMessage whose type is the request's class name and whose data is its
 * JSON, and reads one reply. Every connect failure, timeout or service-side error on a request
 * reaches the caller as a BsException. Once a StopService request has been sent, the disconnect
 * callback stops firing.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Ocean.Commons;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.NamedPipe;
using Ocean.Commons.NamedPipe.Models;

namespace Ocean.Launcher.Libraries.Client
{
    public class BridgeServiceCommunicator : IBridgeServiceCommunicator
    {
        // 接続・応答の待ち時間(ミリ秒)
        private const int ConnectTimeout = 3000;
        /// <summary>
        /// Limit on the time Send waits for a reply after it has connected.
        /// </summary>
        private const int ResponseTimeout = 10000;
        /// <summary>
        /// Used both as the connect timeout of the listening loop and as its pause between
        /// attempts. While the service is down, each round therefore takes about 1000 ms to time
        /// out plus 1000 ms of delay, so about one attempt every 2 seconds.
        /// </summary>
        private const int RetryInterval = 1000;

        private readonly ILogger<BridgeServiceCommunicator> _logger;
        /// <summary>
        /// The pipe name is read from AppSettings once per instance, when the field is initialized.
        /// </summary>
        private readonly string _pipeName = AppSettings.Values[AppSettings.BridgePipeName];
        // StopService を送った後の切断は通知しない
        private bool _stopService;

        public BridgeServiceCommunicator(ILogger<BridgeServiceCommunicator> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Keeps a connection on which the service pushes; retries until the service is up and
        /// after a lost connection (then calls disconnected).
        /// </summary>
        public void Connect(Action<BsAction, string> bridgeServiceAction, Func<Task> disconnected, Func<string, Task> sendUpdateLauncher)
        {
            // The loop is never left, and Connect returns at once without awaiting it. Calling
            // Connect twice starts two independent listeners.
            Task.Run(async () =>
            {
                while (true)
                {
                    var connected = false;
                    try
                    {
                        // If the service is not running, Open throws after RetryInterval. The
                        // outer catch swallows that, and the loop waits before trying again.
                        using (var pipe = await Open(RetryInterval))
                        {
                            // The first message on this connection is a Listen message, which sets
                            // it apart from the one-shot request connections that Send opens.
                            new PipeMessage { type = PipeMessage.Listen }.Write(pipe);
                            // This is set only after the Listen message has been written, so
                            // disconnected fires only for connections that were really made, never
                            // for failed attempts.
                            connected = true;
                            var reader = new StreamReader(pipe);
                            PipeMessage push;
                            // ReadAsync returns null when the stream ends, which this loop treats
                            // as the service closing the pipe.
                            while ((push = await PipeMessage.ReadAsync(reader)) != null)
                            {
                                try
                                {
                                    // Messages that carry an action go to bridgeServiceAction. Of
                                    // the rest, only the UpdateLauncher type is handled, and any
                                    // other message is ignored.
                                    if (push.action != null)
                                    {
                                        bridgeServiceAction(push.action.Value, push.message);
                                    }
                                    else if (push.type == PipeMessage.UpdateLauncher)
                                    {
                                        await sendUpdateLauncher(push.message);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failing handler is only logged, so one bad push does not
                                    // drop the listening connection.
                                    _logger.LogError(e, "[BridgeService Error] push " + push.action);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // サービス未起動・切断
                    }
                    // _stopService is only ever set, never cleared. After a StopService request,
                    // no later drop is reported either.
                    if (connected && !_stopService)
                    {
                        try
                        {
                            await disconnected();
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, "[BridgeService Error] disconnected");
                        }
                    }
                    await Task.Delay(RetryInterval);
                }
            });
        }

        /// <summary>
        /// The request's class name is the message type. Requests that do not derive from
        /// LauncherActionBaseModel are sent with a null launcher_action.
        /// </summary>
        public async Task<TResponse> SendLauncherAction<TRequest, TResponse>(TRequest request)
        {
            var typename = request.GetType().Name;
            var launcherAction = (request as LauncherActionBaseModel)?.launcher_action;
            _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");
            try
            {
                // The flag is set before sending, so the disconnect that the stop causes is not
                // reported even if no reply arrives and Send throws.
                _stopService |= launcherAction == LauncherAction.StopService;
                var response = await Send(new PipeMessage
                {
                    type = typename,
                    launcher_action = launcherAction,
                    data = JsonUtility.ToJson(request),
                });
                // A reply with no data is read as an empty JSON object, so TResponse comes back
                // with default members instead of failing.
                return JsonUtility.DeserializeFromJsonString<TResponse>(response.data ?? "{}");
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }
        }

        /// <summary>
        /// Blocks the calling thread until the reply arrives, or until Send throws its BsException.
        /// </summary>
        public LauncherActionResponseModel SendLauncherActionSync(LauncherActionBaseModel request)
        {
            // ウィンドウが閉じる・アプリが終了する前にサービスへ届くよう応答まで待つ
            return SendLauncherAction<LauncherActionBaseModel, LauncherActionResponseModel>(request).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Each request uses its own connection, which is disposed after one reply. Any exception
        /// while connecting, writing or reading becomes BsException(TimeOut), including
        /// cancellation of the read once ResponseTimeout (10000 ms) has passed.
        /// </summary>
        private async Task<PipeMessage> Send(PipeMessage request)
        {
            PipeMessage response;
            try
            {
                using (var pipe = await Open(ConnectTimeout))
                using (var cancel = new CancellationTokenSource(ResponseTimeout))
                {
                    request.Write(pipe);
                    response = await PipeMessage.ReadAsync(new StreamReader(pipe), cancel.Token);
                }
            }
            catch (Exception)
            {
                // 接続できない・時間内に応答がない
                throw new BsException(BsErrorCode.TimeOut);
            }
            // A null reply means the pipe closed before a message arrived, and it is reported the
            // same way as a timeout.
            if (response == null)
            {
                throw new BsException(BsErrorCode.TimeOut);
            }
            // An error code set by the service is thrown with that code rather than as a timeout.
            if (response.error != null)
            {
                throw new BsException(response.error.Value);
            }
            return response;
        }

        /// <summary>
        /// Connects to the pipe on the local machine ("."). On failure the stream is disposed
        /// before the exception is rethrown, so a failed attempt leaves no open handle behind.
        /// </summary>
        private async Task<NamedPipeClientStream> Open(int timeout)
        {
            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                await pipe.ConnectAsync(timeout);
                return pipe;
            }
            catch (Exception)
            {
                pipe.Dispose();
                throw;
            }
        }
    }
}
