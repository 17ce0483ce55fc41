/*
 * Gathers hardware and operating system facts for a setup check and grades several of them as
 * passed, warning or failed. Memory size, clock speed, OS name and architecture come from WMI
 * through shared static searchers read by GetValue. CPU and memory structures are instead filled
 * directly by kernel32 calls. The grading methods return a display string and report their verdict
 * through the ref msg parameter. WindowsName also applies the unsupported-OS list and the target
 * framework version taken from SetupConfig.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;

namespace Setup
{
    public class SystemInfo
    {
        #region 公共变量

        // 获取计算机上存储器的信息 
        [System.Runtime.InteropServices.DllImport("kernel32")]
        static extern void GlobalMemoryStatus(ref MemoryInfo memInfo);
        // 获取CPU信息 
        [System.Runtime.InteropServices.DllImport("kernel32")]
        static extern void GetSystemInfo(ref CpuInfo cpuInfo);
        // 函数GetWindowsDirectory获取Windows目录 
        [System.Runtime.InteropServices.DllImport("kernel32")]
        static extern void GetWindowsDirectory(System.Text.StringBuilder WinDir, int count);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        static extern void GetSystemDirectory(System.Text.StringBuilder SysDir, int count);
        #endregion


        #region WMI相关

        /// <summary>
        /// The searchers are built once at type initialization and shared by all instances; each
        /// GetValue call runs its query again.
        /// </summary>
        public static ManagementObjectSearcher PhysicalMemory = new ManagementObjectSearcher("select * from Win32_PhysicalMemory");
        public static ManagementObjectSearcher AvailMemory = new ManagementObjectSearcher("select * from Win32_PhysicalMemory");
        public static ManagementObjectSearcher Processor = new ManagementObjectSearcher("select * from Win32_Processor");
        public static ManagementObjectSearcher Os = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
        public static ManagementObjectSearcher VideoController = new ManagementObjectSearcher("select * from Win32_VideoController");
        public static ManagementObjectSearcher CompSys = new ManagementObjectSearcher("select * from Win32_ComputerSystem");

        #endregion
        #region 常量 
        // 声明一常量供调用 
        const int CHAR_COUNT = 128;
        #endregion

        public SystemInfo() { }

        #region 得到CPUID 
        /// <summary>
        /// 获取CPUID
        /// </summary>
        /// <returns></returns>
        public string GetCpuId()
        {
            // Only the first processor instance is read; if WMI returns no instances, the result
            // stays null.
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection mo = mc.GetInstances();
            string strCpuID = null;
            foreach (ManagementObject mo1 in mo)
            {
                strCpuID = mo1.Properties["ProcessorId"].Value.ToString();
                break;
            }
            return strCpuID;
        }
        #endregion

        #region 获取CPU信息 
        /// <summary>
        /// get cpu info
        /// </summary>
        /// <returns></returns>
        public CpuInfo GetCpuInfo()
        {
            CpuInfo cpuInfo = new CpuInfo();
            // The kernel32 call fills the passed value by reference, and nothing is checked
            // afterwards.
            GetSystemInfo(ref cpuInfo);
            return cpuInfo;
        }
        #endregion

        #region 获取内存容量 
        /// <summary>
        /// 获取内存
        /// </summary>
        /// <returns></returns>
        public MemoryInfo GetMemoryInfo()
        {
            MemoryInfo memInfo = new MemoryInfo();
            GlobalMemoryStatus(ref memInfo);
            return memInfo;
        }
        #endregion

        #region 获取内存信息 
        public string PhyMemory(ref string msg)
        {
            decimal m = 0;
            // Called for its checks; the status it writes to msg is overwritten by the memory
            // threshold below.
            WindowsName(ref msg);
            ///以KB计算
            m = Convert.ToDecimal(GetValue(SystemInfo.Os, "TotalVisibleMemorySize")) / 1024;
            // TotalVisibleMemorySize is in kilobytes, so dividing by 1024 gives megabytes. For
            // example, 2097152 KB is 2048 MB and passes, 786432 KB is 768 MB and warns, and 512 MB
            // or less fails.
            if (m > 960)
                msg = "已通过";
            else if (m > 512)
                msg = "警告";
            else
                msg = "未通过";
            // Convert.ToInt64 rounds the megabyte figure to the nearest whole number, with ties
            // going to the even value.
            return string.Format("{0} MB", Convert.ToInt64(m));
        }

        /// <summary>
        /// 获取可用内存信息
        /// </summary>
        /// <returns></returns>
        public string AvailableMemory(ref string msg)
        {
            decimal m = 0;
            WindowsName(ref msg);
            ///以KB计算
            m = Convert.ToDecimal(GetValue(SystemInfo.Os, "FreePhysicalMemory")) / 1024;
            // FreePhysicalMemory is also in kilobytes; more than 1024 MB free passes, and anything
            // else is a warning, never a failure.
            if (m > 1024)
                msg = "已通过";
            else
                msg = "警告";
            return string.Format("{0} MB", Convert.ToInt64(m));
        }
        #endregion


        /// <summary>
        /// 获取CPU时钟主频
        /// </summary>
        /// <returns>CPU时钟主频</returns>
        public string ProcessorClockSpeed(ref string msg)
        {
            // CurrentClockSpeed is in MHz, so dividing by 1000 gives GHz. For example, 2400
            // becomes 2.400GHz and passes, while exactly 1000 gives 1, which is not above 1 and
            // warns.
            decimal clockSpeed = Convert.ToDecimal(GetValue(SystemInfo.Processor, "CurrentClockSpeed")) / 1000;
            //windows最小1GHz
            if (clockSpeed > 1)
                msg = "已通过";
            else
                msg = "警告";
            return clockSpeed.ToString("f3") + "GHz";
        }




        /// <summary>
        /// 获取Windows名称
        /// </summary>
        /// <returns></returns>
        public string WindowsName(ref string msg)
        {
            // The WMI Name value holds the product name followed by paths separated by '|', so
            // only the text before the first '|' is kept.
            string windowsName = GetValue(SystemInfo.Os, "Name").ToString().Split('|')[0];
            object sp = GetValue(SystemInfo.Os, "CSDVersion");
            string servicePack = sp == null ? null : sp.ToString();
            // SetupConfig.NotSupportOS is a comma-separated list; an empty or whitespace value
            // turns the check off, and each entry is matched as a substring of the name.
            string[] notSupportOS = SetupConfig.NotSupportOS.Trim().Length > 0 ? SetupConfig.NotSupportOS.Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
            if (notSupportOS != null)
            {
                foreach (string item in notSupportOS)
                {
                    if (windowsName.Contains(item))
                    {
                        msg = "未通过";
                        return windowsName;
                    }
                }
            }
            // When SICheckHelper.CompareVersion of the target framework version against 4.5 is
            // positive, a name containing 7 or 2008 with no service pack fails.
            if (SICheckHelper.CompareVersion(SetupConfig.TargetFrameworkVersion, "4.5") > 0)
            {
                if (windowsName.Contains("7") || windowsName.Contains("2008"))
                {
                    if (string.IsNullOrEmpty(servicePack))
                    {
                        msg = "未通过";
                        return windowsName;
                    }
                }
            }
            // A name that passes every check above is graded passed only if it contains Server;
            // other editions get a warning.
            msg = "已通过";
            if (!windowsName.Contains("Server"))
                msg = "警告";
            // A space goes between name and service pack only when a service pack exists;
            // otherwise the name is returned unchanged.
            return string.Format("{0}{1}{2}", windowsName, string.IsNullOrEmpty(servicePack) ? "" : " ", servicePack);
        }

        /// <summary>
        /// 获取操作系统位数
        /// </summary>
        /// <returns></returns>
        public string Win32Or64Bit()
        {
            // SystemType comes from the first Win32_ComputerSystem instance and is a string such
            // as x64-based PC.
            return GetValue(SystemInfo.CompSys, "SystemType").ToString();
        }

        /// <summary>
        /// 获取Windows版本
        /// </summary>
        /// <returns></returns>
        public string WindowsVersion()
        {
            return System.Environment.OSVersion.Version.ToString();
        }

        public string ServicePack()
        {
            // Returns an empty string instead of null when no service pack is reported.
            if (!String.IsNullOrEmpty(Environment.OSVersion.ServicePack))
                return Environment.OSVersion.ServicePack;
            return "";
        }


        /// <summary>
        /// Returns the property from the first instance the query yields, which may itself be null,
        /// as with CSDVersion. When the query yields no instances, NotSupportedException is thrown
        /// and reaches the callers above.
        /// </summary>
        public static object GetValue(ManagementObjectSearcher searcher, string propName)
        {
            foreach (ManagementObject instance in searcher.Get())
            {
                return instance[propName];
            }
            throw new NotSupportedException();
        }

    }
}
