using System.Diagnostics;
using System.Threading.Tasks;

namespace Ocean.Launcher.Libraries
{
    /// <summary>
    /// Starts and restarts a Windows service through the service control command (sc).
    /// </summary>
    public static class ServiceControllerUtil
    {
        /// <summary>
        /// Runs "sc start NAME" and returns its exit code (0 = success).
        /// </summary>
        public static async Task<int> StartAsync(string serviceName)
        {
            using (var proc = Start("start", serviceName))
            {
                await proc.WaitForExitAsync();
                return proc.ExitCode;
            }
        }

        /// <summary>
        /// Runs "sc stop NAME", then "sc start NAME".
        /// </summary>
        public static void Restart(string serviceName)
        {
            foreach (var command in new[] { "stop", "start" })
            {
                using (var proc = Start(command, serviceName))
                {
                    proc.WaitForExit();
                }
            }
        }

        private static Process Start(string command, string serviceName)
        {
            var info = new ProcessStartInfo("sc")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            info.ArgumentList.Add(command);
            info.ArgumentList.Add(serviceName);
            return Process.Start(info);
        }
    }
}
