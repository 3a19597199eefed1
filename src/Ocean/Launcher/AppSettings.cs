using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Ocean.Launcher
{
    /// <summary>
    /// The "AppSettings" section of appsettings.json (next to the program). Environment variables
    /// override it, e.g. AppSettings__Protocol.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Key of the API server's base URL.
        /// </summary>
        public const string ConnectionStringsProtocol = "Protocol";
        /// <summary>
        /// Key of the SignalR hub URL.
        /// </summary>
        public const string ConnectionStringsSignalR = "SignalR";
        /// <summary>
        /// Key of the bridge service's pipe name.
        /// </summary>
        public const string BridgePipeName = "BridgePipeName";

        public static Dictionary<string, string> Values { get; } = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .Build()
            .GetSection("AppSettings")
            .GetChildren()
            .ToDictionary(c => c.Key, c => c.Value, StringComparer.OrdinalIgnoreCase);
    }
}
