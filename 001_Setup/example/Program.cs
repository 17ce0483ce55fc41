/*
 * Takes five arguments and sets up a site step by step: it prints system and IIS facts, creates
 * the website and then the virtual directory with its pool unless each already exists, stops and
 * starts that pool, restarts IIS, writes the "BackupDB" connection string into the site's
 * Web.config, and lists the sites with their ports. Each step runs only after the one before it
 * succeeds, and any exception ends the program. Exit code 1 means wrong usage and 0 means every
 * step ran.
 */
using System;
using System.Collections;
using System.IO;
using Setup;

namespace Example
{
    /// <summary>
    /// 安装示例：检查系统，创建网站、虚拟目录和应用程序池，写入Web.config的连接字符串
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Any count other than five prints usage and returns 1 before anything is read or
            // created.
            if (args.Length != 5)
            {
                Console.WriteLine("用法: Example.exe <网站名称> <端口> <网站目录> <虚拟目录名称> <连接字符串>");
                return 1;
            }
            // The directory is made absolute against the current directory, so "web" run from
            // C:\setup becomes C:\setup\web for the site, the virtual directory and Web.config
            // alike.
            string website = args[0], path = Path.GetFullPath(args[2]), vdir = args[3];
            // A port that is not a number throws here, before any IIS change.
            int port = int.Parse(args[1]);

            SystemInfo info = new SystemInfo();
            // msg is passed by ref and never cleared; C# evaluates arguments left to right, so
            // each line prints the message left by its own call, read just after that call.
            string msg = string.Empty;
            Console.WriteLine("操作系统: {0} [{1}]", info.WindowsName(ref msg), msg);
            Console.WriteLine("物理内存: {0} [{1}]", info.PhyMemory(ref msg), msg);
            Console.WriteLine("可用内存: {0} [{1}]", info.AvailableMemory(ref msg), msg);
            Console.WriteLine("CPU主频: {0} [{1}]", info.ProcessorClockSpeed(ref msg), msg);
            Console.WriteLine("系统类型: {0}, 版本 {1}{2}, CPUID {3}, CPU {4}个, 内存 {5} 字节",
                info.Win32Or64Bit(), info.WindowsVersion(), info.ServicePack(), info.GetCpuId(),
                info.GetCpuInfo().dwNumberOfProcessors, info.GetMemoryInfo().dwTotalPhys);
            Console.WriteLine("IIS: 已安装 {0}, 版本 {1}", SIIisHelper.IsIISSetup, SIIisHelper.GetIISVersion());

            if (SIIisHelper.IsWebsiteExist(website))
                Console.WriteLine("网站{0}已存在", website);
            else
            {
                SIIisHelper.CreateNewIISWebServer(website, path, port);
                Console.WriteLine("已创建网站{0}", website);
            }
            if (SIIisHelper.GetVirtualDir(website, vdir))
                Console.WriteLine("虚拟目录{0}已存在", vdir);
            else
            {
                SIIisHelper.CreateNewVirtualDir(website, vdir, path, "v4.0", SIIisHelper.GetDefaultVirtualDirSetting(path, vdir));
                Console.WriteLine("已创建虚拟目录{0}及其应用程序池", vdir);
            }

            string error = string.Empty;
            // The pool is looked up only after creation, so a newly made virtual directory's pool
            // is found too.
            string pool = SIIisHelper.GetAppPoolName(website, vdir, path, ref error);
            Console.WriteLine("停止应用程序池{0}: {1}", pool, SIIisHelper.StopApplicationPool(pool, ref error));
            Console.WriteLine("启动应用程序池{0}: {1}", pool, SIIisHelper.StartApplicationPool(pool, ref error));
            SIIisHelper.StopIIS();
            SIIisHelper.StartIIS();
            Console.WriteLine("已重启IIS");

            SIXmlHelper config = new SIXmlHelper(XmlType.WebConfig, path);
            // "BackupDB" is the name BackupAppService reads from ConnectionStrings, so the service
            // uses this value.
            config.ModifyWebConfigConnectionString("BackupDB", args[4]);
            config.Save();
            Console.WriteLine("Web.config连接字符串: {0}", config.GetConnectionString("BackupDB"));

            foreach (DictionaryEntry site in SIIisHelper.GetLocationIIsWebServers())
                Console.WriteLine("网站: {0} (ID {1}, 端口 {2})", site.Key, site.Value, SIIisHelper.SitePort((string)site.Key));
            Console.WriteLine("应用程序池: {0}", pool);
            return 0;
        }
    }
}
