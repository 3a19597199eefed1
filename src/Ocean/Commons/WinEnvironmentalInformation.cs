using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Ocean.Commons
{
    /// <summary>Information about this PC for the login log and the install window; each call may throw.</summary>
    public static class WinEnvironmentalInformation
    {
        private const double GB = 1024d * 1024 * 1024;

        /// <summary>Free space of the drive holding the directory (the system drive when null), e.g. "12.3 GB".</summary>
        public static string GetSystemDriveAvailableFreeSpace(string directory)
        {
            string root = Path.GetPathRoot(string.IsNullOrEmpty(directory) ? Environment.SystemDirectory : Path.GetFullPath(directory));
            var drive = new DriveInfo(string.IsNullOrEmpty(root) ? "/" : root);
            return (drive.AvailableFreeSpace / GB).ToString("0.0") + " GB";
        }

        public static string GetDefaultBrowser()
        {
            if (OperatingSystem.IsWindows())
            {
                return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", "ProgId", null)?.ToString();
            }
            return Environment.GetEnvironmentVariable("BROWSER");
        }

        public static string GetOSName()
        {
            return RuntimeInformation.OSDescription;
        }

        public static string GetMemoryGB()
        {
            return (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / GB).ToString("0.0");
        }

        public static string GetProcessorName()
        {
            if (OperatingSystem.IsWindows())
            {
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", null)?.ToString();
            }
            return ReadValue("/proc/cpuinfo", "model name", ':') ?? RuntimeInformation.ProcessArchitecture.ToString();
        }

        public static string GetGraphicBoardName()
        {
            if (OperatingSystem.IsWindows())
            {
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000", "DriverDesc", null)?.ToString();
            }
            // Linux: the driver of the first display card
            return ReadValue("/sys/class/drm/card0/device/uevent", "DRIVER", '=');
        }

        // The value of the first "key<separator>value" line of a file, null when there is none
        private static string ReadValue(string path, string key, char separator)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var line = File.ReadLines(path).FirstOrDefault(l => l.StartsWith(key));
            return line?.Substring(line.IndexOf(separator) + 1).Trim();
        }
    }
}
