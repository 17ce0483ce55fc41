/*
 * Reads two appSettings keys of the running program's config file on each access, returning an
 * empty string instead of null when a key is absent, so callers can test with
 * string.IsNullOrEmpty.
 */
using System.Configuration;

namespace Setup
{
    /// <summary>
    /// 安装程序配置，读取运行程序的 appSettings，未配置时为空
    /// </summary>
    public class SetupConfig
    {
        /// <summary>
        /// 不支持的操作系统，逗号分隔，为空时不检查
        /// </summary>
        public static string NotSupportOS
        {
            get { return ConfigurationManager.AppSettings["NotSupportOS"] ?? string.Empty; }
        }

        /// <summary>
        /// 产品所需的.NET Framework版本
        /// </summary>
        public static string TargetFrameworkVersion
        {
            get { return ConfigurationManager.AppSettings["TargetFrameworkVersion"] ?? string.Empty; }
        }
    }
}
