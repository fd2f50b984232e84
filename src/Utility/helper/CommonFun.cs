/*
 * Launches the bundled tutorial and copies the bundled Steam folder into the installed Steam
 * directory. Each reports its outcome in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SolteTra.Utility.helper
{
    public class CommonFun
    {
        /// <summary>
        /// 使用教程: starts Course\DevCourse.exe under the application directory.
        /// </summary>
        public static void DevCourse()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory + "Course";
            // If the executable is missing, the method reports it and returns without starting
            // anything.
            if (!File.Exists(Path.Combine(dir, "DevCourse.exe")))
            {
                MivetorMessageBox.Show("提示信息", "未找到使用教程。");
                return;
            }
            ProcessStartInfo p1 = new ProcessStartInfo();
            p1.FileName = Path.Combine(dir, "DevCourse.exe");
            // The tutorial runs with the Course folder as its current directory.
            p1.WorkingDirectory = dir;
            Process.Start(p1);
        }

        /// <summary>
        /// Steam替换: copies the application's Steam folder over the Steam installation.
        /// </summary>
        public static void SteamReplace()
        {
            try
            {
                // GetValue returns null when the key or value is absent; Path.Combine then throws,
                // and the catch reports failure. A missing Steam source folder fails the same way.
                string steamPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null);
                string source = AppDomain.CurrentDomain.BaseDirectory + "Steam";
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    // Example: source C:\App\Steam and file C:\App\Steam\bin\a.dll give
                    // "\bin\a.dll", which is trimmed to "bin\a.dll". Without the trim,
                    // Path.Combine would treat the rooted part as absolute and drop steamPath.
                    string target = Path.Combine(steamPath, file.Substring(source.Length).TrimStart('\\', '/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Existing files are overwritten. Files copied before a failure stay in place.
                    File.Copy(file, target, true);
                }
                MivetorMessageBox.Show("提示信息", "Steam替换成功。");
            }
            catch
            {
                MivetorMessageBox.Show("提示信息", "Steam替换失败，请确认已安装Steam。");
            }
        }
    }
}
