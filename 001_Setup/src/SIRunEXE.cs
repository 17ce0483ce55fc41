/*
 * Runs a command line through cmd.exe /c with no window and returns only what it wrote to standard
 * output.
 */
using System.Diagnostics;

namespace Setup
{
    /// <summary>
    /// 通过命令行(cmd.exe /c)执行命令
    /// </summary>
    public class SIRunEXE
    {
        /// <summary>
        /// 执行命令，等待结束并返回其输出
        /// </summary>
        /// <param name="cmd">命令行</param>
        /// <returns>命令输出</returns>
        public static string RunCmd(string cmd)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/c " + cmd);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before WaitForExit, because waiting first can hang
                // once a child fills the pipe buffer; standard error is not redirected and is not
                // captured.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
