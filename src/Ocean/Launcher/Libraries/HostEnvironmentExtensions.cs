using Microsoft.Extensions.Hosting;

namespace Ocean.Launcher.Libraries
{
    public static class HostEnvironmentExtensions
    {
        /// <summary>
        /// True in the "Local" environment.
        /// </summary>
        public static bool IsLocal(this IHostEnvironment env)
        {
            return env.IsEnvironment("Local");
        }
    }
}
