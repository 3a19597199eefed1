/*
 * Holds one SignalR hub connection, built lazily from the configured URL and shared by maintenance
 * notifications and outgoing calls. Connect registers the maintenance handler and starts the
 * connection. Send chains each invocation onto the previous one, so calls reach the hub in the
 * order they were made. Every start and invocation shares a single StartAsync task through
 * ConnectAsync, which starts again after a failed start. All work runs in the background through
 * Run, so exceptions are logged and never reach the caller.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Ocean.Commons.Defines;

namespace Ocean.Launcher.Libraries.Helper
{
    public class SignalControlHelper : ISignalControlHelper
    {
        /// <summary>
        /// サーバーからのメンテナンス通知 (MaintenanceType, bool)
        /// </summary>
        public const string ReceiveMaintenance = "ReceiveMaintenance";

        private readonly ILogger<SignalControlHelper> _logger;
        /// <summary>
        /// Guards _connection, _connecting and _sending. GetConnection relies on its callers
        /// already holding it.
        /// </summary>
        private readonly object _lock = new object();
        private HubConnection _connection;
        /// <summary>
        /// The StartAsync task of the current connection, which all callers await together. It is
        /// null until the first connect and after DisconnectAll.
        /// </summary>
        private Task _connecting;
        /// <summary>
        /// Tail of the send chain. It starts out completed so that the first Send runs without
        /// waiting.
        /// </summary>
        private Task _sending = Task.CompletedTask;

        public SignalControlHelper(ILogger<SignalControlHelper> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// generalハブに接続し、メンテナンス通知をonMaintenanceに渡す
        /// </summary>
        public void Connect(Func<MaintenanceType, bool, Task> onMaintenance)
        {
            // The handler is removed before it is added, so calling Connect again replaces the
            // callback instead of registering a second one.
            lock (_lock)
            {
                GetConnection().Remove(ReceiveMaintenance);
                _connection.On<MaintenanceType, bool>(ReceiveMaintenance, onMaintenance);
            }
            // Fire-and-forget: a failed start is only logged by Run, and the next Send or Connect
            // tries to start again.
            _ = Run("Connect", async () => await ConnectAsync());
        }

        public void Send(HubType hubType, GeneralServerHubMethod method, string accId, string value)
        {
            // 送信順を保つ
            lock (_lock)
            {
                var before = _sending;
                // Each send awaits the previous one's task. Run never throws, so a failed send
                // still completes its task and does not block the sends queued after it.
                _sending = Run("Send " + method, async () =>
                {
                    await before;
                    var connection = await ConnectAsync();
                    await connection.InvokeAsync(method.ToString(), accId, value);
                });
            }
        }

        /// <summary>
        /// The fields are cleared under the lock, but the old connection is disposed outside it.
        /// The next Connect or Send builds a new connection, which has no maintenance handler until
        /// Connect is called again.
        /// </summary>
        public void DisconnectAll()
        {
            HubConnection connection;
            lock (_lock)
            {
                connection = _connection;
                _connection = null;
                _connecting = null;
            }
            if (connection != null)
            {
                _ = Run("DisconnectAll", async () => await connection.DisposeAsync());
            }
        }

        public void ClearCallbackEvent(HubType hubType)
        {
            lock (_lock)
            {
                _connection?.Remove(ReceiveMaintenance);
            }
        }

        /// <summary>
        /// Creates the connection on first use without starting it. Callers must hold _lock.
        /// </summary>
        private HubConnection GetConnection()
        {
            if (_connection == null)
            {
                _connection = new HubConnectionBuilder()
                    .WithUrl(AppSettings.Values[AppSettings.ConnectionStringsSignalR])
                    .Build();
            }
            return _connection;
        }

        private async Task<HubConnection> ConnectAsync()
        {
            HubConnection connection;
            Task connecting;
            lock (_lock)
            {
                connection = GetConnection();
                // 未接続または前回の接続に失敗していれば接続し直す
                if (_connecting == null || (_connecting.IsCompleted && connection.State == HubConnectionState.Disconnected))
                {
                    _connecting = connection.StartAsync();
                }
                connecting = _connecting;
            }
            // The task is awaited outside the lock. An exception from a failed start propagates to
            // the caller, which here is always inside Run.
            await connecting;
            return connection;
        }

        /// <summary>
        /// Runs the action and logs its completion or its exception. It never throws, which the
        /// send chain and the fire-and-forget calls depend on.
        /// </summary>
        private async Task Run(string name, Func<Task> action)
        {
            try
            {
                await action();
                _logger.LogDebug("[signal] " + name + " end.");
            }
            catch (Exception e)
            {
                _logger.LogError("[signal " + name + " Error] " + e.Message);
                _logger.LogError(e.StackTrace);
            }
        }
    }
}
