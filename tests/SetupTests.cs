using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Setup;
using Xunit;

namespace Tests
{
    /// <summary>Setup's jobs, each on a new store of the IIS stand-in.</summary>
    public class SetupTests : IDisposable
    {
        private const string Site = "Default Web Site";
        /// <summary>
        /// xUnit builds a new instance for each test, and the "N" GUID (32 hex digits) gives each
        /// instance its own directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));

        public SetupTests()
        {
            Directory.CreateDirectory(_dir);
            // IIS_METABASE is process-wide, so each new instance repoints it; the MetaBase.xml
            // file is not created here.
            Environment.SetEnvironmentVariable("IIS_METABASE", Path.Combine(_dir, "MetaBase.xml"));
        }

        public void Dispose()
        {
            // Recursive, so the store, the state file and any written configs go with the
            // directory.
            Directory.Delete(_dir, true);
        }

        private static string OsCaption()
        {
            return File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
        }

        [Fact]
        public void SystemCheckGradesThisMachine()
        {
            SystemInfo info = new SystemInfo();
            string msg = null;
            Assert.Equal(OsCaption(), info.WindowsName(ref msg));
            Assert.Equal("警告", msg);
            long totalMb = Convert.ToInt64(info.PhyMemory(ref msg).Replace(" MB", ""));
            // Memory grades: above 960 MB passes (已通过), above 512 MB warns (警告), anything else
            // fails (未通过). For example, 2048 passes, 800 warns and exactly 512 fails.
            Assert.Equal(totalMb > 960 ? "已通过" : totalMb > 512 ? "警告" : "未通过", msg);
            Assert.InRange(Convert.ToInt64(info.AvailableMemory(ref msg).Replace(" MB", "")), 1, totalMb);
            // Three decimals of GHz, for example a 2400 MHz clock shows as "2.400GHz".
            Assert.Matches(@"^\d+\.\d{3}GHz$", info.ProcessorClockSpeed(ref msg));
            Assert.Matches("^(x64|X86|ARM64|ARM)-based PC$", info.Win32Or64Bit());
            Assert.Equal(Environment.OSVersion.Version.ToString(), info.WindowsVersion());
            Assert.Equal("", info.ServicePack());
            Assert.Matches("^[0-9A-F]{16}$", info.GetCpuId());
            Assert.Equal((uint)Environment.ProcessorCount, info.GetCpuInfo().dwNumberOfProcessors);
            MemoryInfo memory = info.GetMemoryInfo();
            Assert.Equal((uint)Marshal.SizeOf(typeof(MemoryInfo)), memory.dwLength);
            // WMI's total is in KB and this figure in bytes, and both divisions round down, so the
            // MB values may differ by one.
            Assert.InRange((long)(memory.dwTotalPhys.ToUInt64() / 1024 / 1024), totalMb - 1, totalMb);
        }

        [Fact]
        public void SystemCheckFailsAnOsThatIsNotSupported()
        {
            string config = Path.Combine(_dir, "NotSupportOS.config");
            // The list holds "Windows XP" and the first word of this machine's OS caption, so this
            // OS is listed as not supported.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"NotSupportOS\" value=\"Windows XP,"
                + OsCaption().Split(' ')[0] + "\" /></appSettings></configuration>");
            // The appSettings file belongs to an application domain, so only a new domain with its
            // own ConfigurationFile lets the probe read this list.
            AppDomain domain = AppDomain.CreateDomain("NotSupportOS", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.DoCallBack(CheckWindowsName);
                // The results cross back from the other domain through SetData and GetData; the
                // domain is unloaded in finally even when an assertion fails.
                Assert.Equal(OsCaption(), domain.GetData("name"));
                Assert.Equal("未通过", domain.GetData("msg"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Static, so the delegate passed to DoCallBack carries no test instance into the other
        /// domain.
        /// </summary>
        private static void CheckWindowsName()
        {
            string msg = null;
            AppDomain.CurrentDomain.SetData("name", new SystemInfo().WindowsName(ref msg));
            AppDomain.CurrentDomain.SetData("msg", msg);
        }

        [Fact]
        public void CompareVersionComparesPartsAsNumbers()
        {
            Assert.True(SICheckHelper.CompareVersion("4.8", "4.5") > 0);
            // "4.10" must beat "4.9", which a plain string comparison would get wrong; an empty
            // version sorts below any other, and a trailing ".0" changes nothing.
            Assert.True(SICheckHelper.CompareVersion("4.10", "4.9") > 0);
            Assert.True(SICheckHelper.CompareVersion("", "4.5") < 0);
            Assert.Equal(0, SICheckHelper.CompareVersion("4.5", "4.5.0"));
        }

        [Fact]
        public void IisIsDetected()
        {
            Assert.True(SIIisHelper.IsIISSetup);
            Assert.Equal(10, SIIisHelper.GetIISVersion());
        }

        [Fact]
        public void WebsiteIsCreatedAndFound()
        {
            // The next free site id: 2 while only the default site holds 1 (the W3SVC/1 path
            // below), and 3 after Shop takes 2.
            Assert.Equal(2, SIIisHelper.GetWebSiteInfo(8081));
            SIIisHelper.CreateNewIISWebServer("Shop", _dir, 8081);
            Assert.Equal("2", SIIisHelper.GetLocationIIsWebServers()["Shop"]);
            // Site names are matched without regard to case.
            Assert.True(SIIisHelper.IsWebsiteExist("shop"));
            int port;
            Assert.True(SIIisHelper.IsWebsiteExist("Shop", out port));
            Assert.Equal(8081, port);
            Assert.Equal(8081, SIIisHelper.SitePort("Shop"));
            Assert.Equal(3, SIIisHelper.GetWebSiteInfo(8082));
            Assert.False(SIIisHelper.IsWebsiteExist("Other"));

            // A second site on port 8081 is refused with a plain Exception whose message reads "A
            // site with port 8081 already exists.", and no Shop2 is left behind.
            Assert.Equal("已经存在端口号为8081的站点。", Assert.Throws<Exception>(() => SIIisHelper.CreateNewIISWebServer("Shop2", _dir, 8081)).Message);
            Assert.False(SIIisHelper.IsWebsiteExist("Shop2"));
            using (DirectoryEntry shop = new DirectoryEntry("IIS://localhost/W3SVC/2"))
            {
                // A binding with an address in front, in address:port:host form, must still give
                // port 8081 from its middle field.
                shop.Properties["ServerBindings"][0] = "127.0.0.1:8081:";
                shop.CommitChanges();
            }
            Assert.True(SIIisHelper.IsWebsiteExist("Shop", out port));
            Assert.Equal(8081, port);
            Assert.Equal(8081, SIIisHelper.SitePort("Shop"));
        }

        [Fact]
        public void VirtualDirIsCreatedOnceAndDeleted()
        {
            System.Data.PropertyCollection properties = SIIisHelper.GetDefaultVirtualDirSetting(_dir, "backup");
            Assert.Equal(_dir, properties["Path"]);
            SIIisHelper.CreateNewVirtualDir(Site, "backup", _dir, "v4.0", properties);
            Assert.True(SIIisHelper.GetVirtualDir(Site, "backup"));
            string error = null;
            Assert.Equal("backup", SIIisHelper.GetAppPoolName(Site, "backup", _dir, ref error));
            // Creating the same virtual directory twice throws.
            Assert.ThrowsAny<Exception>(() => SIIisHelper.CreateNewVirtualDir(Site, "backup", _dir, "v4.0", properties));
            SIIisHelper.DeleteVirtualDir(Site, "backup");
            Assert.False(SIIisHelper.GetVirtualDir(Site, "backup"));
            Assert.Equal("", SIIisHelper.GetAppPoolName(Site, "backup", _dir, ref error));
            // After deletion the pool name is empty and the error reads "Cannot find site backup".
            Assert.Equal("无法找到站点backup", error);
        }

        [Fact]
        public void AppPoolsAreCreatedAssignedStoppedAndStarted()
        {
            string error = null;
            SIIisHelper.DelegateSitePool(Site, "PoolA", "v4.0", null);
            // An empty virtual directory name with the site's root path asks for the site root's
            // pool, which DelegateSitePool just set.
            Assert.Equal("PoolA", SIIisHelper.GetAppPoolName(Site, "", "/inetpub/wwwroot", ref error));
            Assert.True(SIIisHelper.StopApplicationPool("PoolA", ref error));
            // A new ServerManager each time reads the pool state fresh from the store rather than
            // from an earlier object.
            Assert.Equal(Microsoft.Web.Administration.ObjectState.Stopped, new Microsoft.Web.Administration.ServerManager().ApplicationPools["PoolA"].State);
            Assert.True(SIIisHelper.StartApplicationPool("PoolA", ref error));
            Assert.Equal(Microsoft.Web.Administration.ObjectState.Started, new Microsoft.Web.Administration.ServerManager().ApplicationPools["PoolA"].State);

            SIIisHelper.CreateAppPool("PoolB");
            SIIisHelper.CreateNewVirtualDir(Site, "shop", _dir, "v4.0", null);
            SIIisHelper.AssignAppPool(new DirectoryEntry("IIS://localhost/W3SVC/1/ROOT/shop"), "PoolB");
            Assert.Equal("PoolB", SIIisHelper.GetAppPoolName(Site, "shop", _dir, ref error));
            Assert.True(SIIisHelper.StopApplicationPool("PoolB", ref error));
            // Success leaves error untouched, still null from the start.
            Assert.Null(error);

            Assert.False(SIIisHelper.StartApplicationPool("Missing", ref error));
            // An unknown pool gives false and the message "Cannot get application pool Missing!".
            Assert.Equal("无法获取到应用程序池Missing!", error);
        }

        [Fact]
        public void IisIsStoppedAndStarted()
        {
            string state = Path.Combine(_dir, "w3svc.state");
            SIIisHelper.StopIIS();
            Assert.Equal("stopped", File.ReadAllText(state).Trim());
            SIIisHelper.StartIIS();
            Assert.Equal("started", File.ReadAllText(state).Trim());
            // Starting again after StartIIS must report that the service was already started.
            Assert.Contains("already been started", SIRunEXE.RunCmd("net start w3svc"));
        }

        [Fact]
        public void WebConfigIsEdited()
        {
            File.WriteAllText(Path.Combine(_dir, "Web.config"), "<configuration><appSettings><add key=\"a\" value=\"1\" /><add key=\"b\" value=\"2\" /></appSettings>"
                + "<connectionStrings><add name=\"BackupDB\" connectionString=\"old\" /></connectionStrings></configuration>");
            SIXmlHelper xml = new SIXmlHelper(XmlType.WebConfig, _dir);
            Assert.Equal("old", xml.GetConnectionString("BackupDB"));
            Assert.Equal("", xml.GetConnectionString("Missing"));
            xml.ModifyWebConfigConnectionString("BackupDB", "Host=127.0.0.1");
            // A connection string that does not exist is not added: GetNodes finds no such entry
            // after saving.
            xml.ModifyWebConfigConnectionString("Missing", "x");
            xml.ModifyWebConfigAppSettings(new Dictionary<string, string> { { "a", "10" }, { "z", "0" } });
            xml.ModifyWebConfigAppSettings("b", "20");
            xml.AddOrUpdateWebConfigAppSttings("c", "30");
            xml.AppendByXPath("/configuration/appSettings/add[@key='a']/@value", "0");
            xml.Save();

            xml = new SIXmlHelper(XmlType.WebConfig, _dir);
            Assert.Equal("Host=127.0.0.1", xml.GetConnectionString("BackupDB"));
            // Traced: "a" goes 1 → 10 through the dictionary, then AppendByXPath appends "0" to
            // give 100. "b" goes 2 → 20. "z" is absent, so the dictionary form only changes keys
            // that exist. "c" is added by AddOrUpdate and lands first.
            Assert.Equal(new[] { "c=30", "a=100", "b=20" }, xml.GetNodes("/configuration/appSettings/add").Cast<System.Xml.XmlElement>()
                .Select(e => e.GetAttribute("key") + "=" + e.GetAttribute("value")));
            Assert.Empty(xml.GetNodes("//add[@name='Missing']"));
            // Setting the appSettings node's content to an empty string removes all its add
            // entries.
            xml.ModifyByXPath("/configuration/appSettings", "");
            Assert.Equal("configuration", xml.GetParentNode().Name);
            Assert.Empty(xml.GetNodes("/configuration/appSettings/add"));
        }
    }
}
