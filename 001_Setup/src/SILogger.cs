/*
 * Appends one timestamped line per call to Setup.log beside the program; LogPath is a public
 * static field, so callers can point it elsewhere before logging.
 */
using System;
using System.IO;

namespace Setup
{
    /// <summary>
    /// 安装日志：每行带时间，追加到程序目录下的 Setup.log
    /// </summary>
    public class SILogger
    {
        public static string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.log");

        public static void WriteLog(string msg)
        {
            File.AppendAllText(LogPath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, msg, Environment.NewLine));
        }
    }
}
