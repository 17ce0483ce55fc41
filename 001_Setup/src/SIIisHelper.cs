using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Management;
using Microsoft.Web.Administration;

namespace Setup
{
    public class SIIisHelper
    {
       /// <summary>
       /// ADSI root of the web service, created once per process and shared by
       /// CreateNewIISWebServer and the three GetWebSiteInfo overloads, which enumerate or create
       /// its children.
       /// </summary>
       static DirectoryEntry iisDE = new DirectoryEntry("IIS://localhost/W3SVC");

        public static bool IsIISSetup
        {
            get
            {
                // Registry.GetValue returns null when the key is missing and the "0" default when
                // only the value is missing. Both cases give false, because only a value whose
                // string form is exactly "1" counts as installed.
                object objectValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\" + "Oc Manager\\Subcomponents", "iis_inetmgr", "0");
                if (objectValue == null)
                {
                    return false;
                }
                if (objectValue.ToString().Equals("1"))
                {
                    return true;
                }
                return false;
            }
        }

        public static int GetIISVersion()
        {
            // If the key is missing, reg is null and the next line throws. If MajorVersion is
            // missing, the null value fails the int cast. Every version branch in this class goes
            // through here, so a machine without this key gets an exception instead of a version.
            Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters");
            return (int)reg.GetValue("MajorVersion");
        }

        public static Hashtable GetLocationIIsWebServers()
        {
            // Keys are site display names (ServerComment) and values are ADSI node names, i.e. the
            // numeric site ids as strings. Hashtable.Add throws if two sites share a
            // ServerComment.
            Hashtable iisServer = new Hashtable();
            GetWebSiteInfo(ref iisServer);
            return iisServer;
        }

        /// <summary>
        /// 创建新的IIS WEB网站
        /// </summary>
        /// <param name="webServerName">网站名称</param>
        /// <param name="path">物理路径</param>
        /// <param name="port">网站端口</param>
        public static void CreateNewIISWebServer(string webServerName, string path, int port)
        {
            // Besides returning the next id, this call throws if a site is already bound to
            // exactly ":port:", so a second site with a duplicate port is never created.
            int number = GetWebSiteInfo(port);
            SILogger.WriteLog("查找网站是否存在返回ID偷值" + number);
            // The new IIsWebServer node is named by that numeric id, under the shared W3SVC root.
            using (DirectoryEntry siteDE = (DirectoryEntry)iisDE.Invoke("Create", "IIsWebServer", number))
            {
                try
                {
                    SILogger.WriteLog("创建新实例成功：" + number);
                    siteDE.Invoke("Put", "ServerComment", webServerName);
                    siteDE.Invoke("Put", "KeyType", "IIsWebServer");
                    // The ":port:" form (empty IP, empty host header) is the exact string that
                    // GetWebSiteInfo(int) compares, so a later call with the same port finds this
                    // site.
                    siteDE.Invoke("Put", "ServerBindings", ":" + port + ":");
                    siteDE.Invoke("Put", "ServerState", 2);
                    siteDE.Invoke("Put", "FrontPageWeb", 1);
                    siteDE.Invoke("Put", "DefaultDoc", "Default.aspx");
                    siteDE.Invoke("Put", "ServerAutoStart", 1);
                    siteDE.Invoke("Put", "ServerSize", 1);
                    // SetInfo writes the site node to the metabase first, so the Root child below
                    // has a parent to attach to.
                    siteDE.Invoke("SetInfo", new object[0]);

                    // GetWebSiteInfo(string) later locates sites through this child named "Root"
                    // of class IIsWebVirtualDir, so the name and class must stay as written.
                    using (DirectoryEntry newVDir = siteDE.Children.Add("Root", "IIsWebVirtualDir"))
                    {
                        newVDir.Properties["AppIsolated"][0] = 2;
                        newVDir.Properties["Path"][0] = path;
                        newVDir.Properties["AccessFlags"][0] = 513;
                        newVDir.Properties["FrontPageWeb"][0] = 1;
                        newVDir.Properties["AppFriendlyName"][0] = webServerName;
                        // AppCreate turns the Root directory into an application before the child
                        // and then the site are committed.
                        newVDir.Invoke("AppCreate", true);
                        newVDir.CommitChanges();
                    }
                    siteDE.CommitChanges();
                }
                finally
                {
                    if (siteDE != null)
                    {
                        siteDE.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 创建新的应用程序池，并将其分配至某站点
        /// </summary>
        /// <param name="website">站点名称</param>
        /// <param name="poolname">应用程序池名称</param>
        public static void DelegateSitePool(string website, string poolname, string poolFrameworkVer, System.Data.PropertyCollection properties)
        {
            // Gives a site's root application a pool named poolname, creating the pool if needed,
            // and sets that pool to poolFrameworkVer, integrated pipeline, LocalSystem identity
            // and 32-bit mode. The properties collection is used only on the ADSI branch.
            try
            {
                if (SIIisHelper.GetIISVersion() >= 7)//IIS7
                {
                    ServerManager iisManager = new ServerManager();
                    // When no site has this name, the indexer returns null and the assignment to
                    // Applications[0] below throws.
                    Site siteDe = iisManager.Sites[website];
                    //创建应用程序池
                    SILogger.WriteLog("--开始创建应用程序池IIS7");
                    ApplicationPool newPool = iisManager.ApplicationPools[poolname];
                    // An existing pool is reused. Either way, every setting below is written, so
                    // an existing pool's runtime, pipeline, identity and 32-bit values are
                    // overwritten.
                    if (newPool == null)
                    {
                        iisManager.ApplicationPools.Add(poolname);
                        // The pool is read back through the indexer after Add so that one variable
                        // holds the pool whether it was found or created.
                        newPool = iisManager.ApplicationPools[poolname];
                    }

                    newPool.Name = poolname;
                    newPool.ManagedRuntimeVersion = poolFrameworkVer;
                    newPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                    newPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                    newPool.Enable32BitAppOnWin64 = true;

                    //新站点应用程序池
                    SILogger.WriteLog("--开始创建应用程序池IIS7#2");
                    // Applications[0] is taken as the site's root application.
                    siteDe.Applications[0].ApplicationPoolName = poolname;
                    // One commit writes both the pool settings and the site's pool assignment. The
                    // State check below reads the pool only after that commit.
                    iisManager.CommitChanges();

                    //应用应用程序池启动
                    if (newPool.State == ObjectState.Stopped)
                        newPool.Start();

                    SILogger.WriteLog("--开始创建应用程序池IIS7#3");
                }
                else
                {           //IIS6
                    // GetWebSiteInfo(string) returns the site's Root virtual directory, not the
                    // site node, so the settings and the pool apply to the root application. When
                    // no site matches, it returns null and the first member access throws after
                    // CreateAppPool has already run.
                    using (DirectoryEntry siteDe = GetWebSiteInfo(website))
                    {
                        //SITE DIRECTORYENTRY
                        //记录 ApplicationPools
                        SILogger.WriteLog("--开始创建应用程序池IIS6#4");
                        // The pool is created before AssignAppPool, which names it in AppCreate3.
                        CreateAppPool(poolname);
                        SILogger.WriteLog("--开始创建应用程序池IIS6#5");
                        siteDe.CommitChanges();
                        //更新站点相关配置信息
                        UpdateVDirInfo(siteDe, ref properties);
                        siteDe.CommitChanges();
                        //应用应用程序池到站点
                        SILogger.WriteLog("--开始创建应用程序池IIS6#6");
                        AssignAppPool(siteDe, poolname);
                        SILogger.WriteLog("--开始创建应用程序池IIS6#7");
                        // aspnet_regiis is run on this directory's metabase path last, after the
                        // pool assignment.
                        SetAspnetVersion(siteDe);
                        SILogger.WriteLog("--开始创建应用程序池IIS6#8");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 创建新虚拟目录,并分配应用程序池
        /// </summary>
        /// <param name="website">站点名称</param>
        /// <param name="virDirName">虚拟目录名称</param>
        /// <param name="pathToRoot">物理路径</param>
        /// <param name="poolFrameworkVer">应用程序池.net版本</param>
        /// <param name="properties">虚拟目录属性</param>
        public static void CreateNewVirtualDir(string website, string virDirName, string pathToRoot, string poolFrameworkVer, System.Data.PropertyCollection properties)
        {
            try
            {
                if (SIIisHelper.GetIISVersion() >= 7)//IIS7
                {
                    ServerManager iisManager = new ServerManager();
                    // Applications.Add creates the application at "/" + virDirName with its root
                    // virtual directory at pathToRoot. The application is then read back by the
                    // same path so it can be configured.
                    iisManager.Sites[website].Applications.Add("/" + virDirName, pathToRoot);
                    Microsoft.Web.Administration.Application application = iisManager.Sites[website].Applications["/" + virDirName];
                    // Each virtual directory gets its own pool, named after the directory.
                    ApplicationPool newPool = iisManager.ApplicationPools[virDirName];

                    //创建应用程序池
                    if (newPool == null)
                    {
                        iisManager.ApplicationPools.Add(virDirName);
                        newPool = iisManager.ApplicationPools[virDirName];
                    }
                    newPool.Name = virDirName;
                    newPool.ManagedRuntimeVersion = poolFrameworkVer;
                    newPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                    newPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                    newPool.Enable32BitAppOnWin64 = true;

                    //新站点应用程序池
                    application.ApplicationPoolName = virDirName;
                    // The recycle runs after the commit, so the pool's worker restarts with the
                    // settings just written.
                    iisManager.CommitChanges();
                    //回收
                    newPool.Recycle();
                }
                else//IIS6
                {
                    // On IIS 6, an existing directory of that name is an error rather than being
                    // reused.
                    if (GetVirtualDir(website, virDirName))
                    {
                        throw new Exception("虚拟目录已存在");
                    }
                    else
                    {
                        using (DirectoryEntry siteDe = GetWebSiteInfo(website))
                        {
                            //SITE DIRECTORYENTRY
                            //记录 ApplicationPools
                            CreateAppPool(virDirName);
                            using (DirectoryEntry newVDir = siteDe.Children.Add(virDirName, "IIsWebVirtualDir"))
                            {
                                // The empty node is committed first so it exists in the metabase.
                                // Its settings are then written, it is made an application, and
                                // both nodes are committed again before AppCreate3 names the pool.
                                newVDir.CommitChanges();
                                siteDe.CommitChanges();
                                //更新站点相关配置信息
                                UpdateVDirInfo(newVDir, ref properties);
                                newVDir.Invoke("AppCreate", true);
                                newVDir.CommitChanges();
                                siteDe.CommitChanges();
                                //应用应用程序池到站点
                                AssignAppPool(newVDir, virDirName);

                                //更新asp.net版本
                                SetAspnetVersion(newVDir);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 创建应用程序池
        /// </summary>
        /// <param name="AppPoolName"></param>
        public static void CreateAppPool(string AppPoolName)
        {
            try
            {
                DirectoryEntry pool;
                // The pool is created only if no child of AppPools has exactly this name, so
                // repeat calls with the same name do nothing. The loop does not stop at the first
                // match.
                DirectoryEntry appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
                bool poolexists = false;
                foreach (DirectoryEntry myPool in appPools.Children)
                {

                    if (myPool.Name == AppPoolName)
                        poolexists = true;
                }
                if (!poolexists)
                {
                    //创建新的应用程序池
                    pool = appPools.Children.Add(AppPoolName, "IIsApplicationPool");
                    //以LocalSystem身份运行应用程序池
                    pool.Properties["AppPoolIdentityType"][0] = 0;
                    // The new pool is committed here. Callers only create it and then name it in
                    // AppCreate3.
                    pool.CommitChanges();
                }

            }
            catch (Exception ex)
            {
                // The failure is logged with the pool name and then rethrown unchanged.
                SILogger.WriteLog(string.Format("程序池[{0}]创建失败，异常:{1}", AppPoolName, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// 将应用程序池分配至站点
        /// </summary>
        /// <param name="newvdir"></param>
        /// <param name="AppPoolName">程序池名称</param>
        public static void AssignAppPool(DirectoryEntry newvdir, string AppPoolName)
        {
            // AppCreate3 binds the given directory node to the named pool. The trailing true asks
            // ADSI to create the pool if it is absent, though callers here create it beforehand.
            try
            {
                //a) 低隔离 - IIS 6.0与IIS 4.0/5.0兼容。将虚拟目录中的文件运行在Inetinfo.exe环境中，是最快的处理方式。 
                //b）中度隔离 - IIS应用程序在独立于inetinfo.exe的池中运行，这在Windows 2000中不支持。将虚拟目录中的文件运行在一个由MTS(Microsoft Transaction Server)管理的DLLHOST.exe进程中。 
                //c）高度隔离 - 这是新的机制，可以让Web站点被隔离进自己的工作进程。在IIS6中，它使用进程来写入一个可分发Web服务器，而非将此功能封装在一个工作进程中。 
                newvdir.Invoke("AppCreate3", 0, AppPoolName, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void SetAspnetVersion(DirectoryEntry VDir)
        {
            try
            {
                //找到aspnet_regiis.exe的路径
                string aspnetRegiisPath = Environment.GetEnvironmentVariable("windir") + @"\Microsoft.NET\Framework\v2.0.50727\aspnet_regiis.exe";
                //执行aspnet_regiis程序关联站点应用程序池
                ProcessStartInfo StartInfo = new ProcessStartInfo(aspnetRegiisPath);
                string argumentUrl = VDir.Path.Substring(VDir.Path.IndexOf("W3SVC", StringComparison.OrdinalIgnoreCase));
                StartInfo.Arguments = " -s " + argumentUrl;
                StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                StartInfo.UseShellExecute = false;
                StartInfo.CreateNoWindow = true;
                StartInfo.RedirectStandardOutput = true;
                StartInfo.RedirectStandardError = true;
                Process process = new Process();
                process.StartInfo = StartInfo;
                process.Start();
                // The call blocks until aspnet_regiis exits, so callers continue only after
                // registration is done.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static System.Data.PropertyCollection GetDefaultVirtualDirSetting(string path, string vdir)
        {
            // Builds exactly the keys UpdateVDirInfo reads, with the value types its casts need:
            // bool for the access and auth flags, int for AppIsolated, AccessFlags and
            // FrontPageWeb, and strings for DefaultDoc, Path and AppFriendlyName. Callers may
            // change values by key before passing the collection on; Add would throw on a repeated
            // key.
            System.Data.PropertyCollection properties = new System.Data.PropertyCollection();
            properties.Add("AccessRead", true);
            properties.Add("AccessExecute", false);
            properties.Add("AuthBasic", true);
            properties.Add("AuthNTLM", true);
            properties.Add("ContentIndexed", true);
            properties.Add("EnableDefaultDoc", true);
            properties.Add("EnableDirBrowsing", false);
            properties.Add("AccessSSL", false);
            properties.Add("AccessScript", false);
            properties.Add("DefaultDoc", "Default.aspx");
            properties.Add("Path", path);
            properties.Add("AppIsolated", 2);
            // The directory name becomes the application's friendly name.
            properties.Add("AppFriendlyName", vdir);
            properties.Add("AccessFlags", 513);
            properties.Add("FrontPageWeb", 1);
            return properties;
        }

        /// <summary>
        /// 删除虚拟目录
        /// </summary>
        /// <param name="website">站点名称</param>
        /// <param name="virDirName">虚拟目录名称</param>
        public static void DeleteVirtualDir(string website, string virDirName)
        {
            try
            {
                if (SIIisHelper.GetIISVersion() >= 7)//IIS7
                {
                    SILogger.WriteLog("--开始创建虚拟目录IIS7");
                    ServerManager iisManager = new ServerManager();
                    // A missing application is a no-op, but an unknown site makes Sites[website]
                    // null, and this line throws.
                    Microsoft.Web.Administration.Application application = iisManager.Sites[website].Applications["/" + virDirName];
                    if (application != null)
                    {
                        iisManager.Sites[website].Applications.Remove(application);
                        iisManager.CommitChanges();
                    }
                }
                else//IIS6
                {
                    SILogger.WriteLog("--开始创建虚拟目录其它");
                    // On IIS 6, GetVirtualDir checks for a child of class IIsWebVirtualDir with
                    // this exact name before anything is deleted.
                    if (!GetVirtualDir(website, virDirName))
                    {
                        //如果虚拟目录不存在的话，无需删除
                        return;
                    }
                    else
                    {
                        using (DirectoryEntry siteDe = GetWebSiteInfo(website))
                        {
                            // siteDe is the site's Root, so its children are the virtual
                            // directories. The Delete call passes the child's own schema class
                            // together with the name.
                            foreach (DirectoryEntry subDe in siteDe.Children)
                            {
                                //需要管理的虚拟目录存在
                                if (subDe.Name == virDirName)
                                {
                                    //删除虚拟目录
                                    siteDe.Invoke("Delete", new string[] { subDe.SchemaClassName, virDirName });
                                    siteDe.CommitChanges();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 更新站点相关配置信息
        /// </summary>
        /// <param name="newDE"></param>
        /// <param name="properties"></param>
        private static void UpdateVDirInfo(DirectoryEntry newDE, ref System.Data.PropertyCollection properties)
        {
            //配置权限
            newDE.Properties["AccessRead"][0] = (bool)properties["AccessRead"];
            // Each value is cast to the exact type GetDefaultVirtualDirSetting stores. A missing
            // key yields null, and both the unboxing casts and ToString throw on it, so partial
            // collections fail here. Values go into slot [0] of each metabase property.
            newDE.Properties["AccessExecute"][0] = (bool)properties["AccessExecute"];
            newDE.Properties["AuthBasic"][0] = (bool)properties["AuthBasic"];
            newDE.Properties["AuthNTLM"][0] = (bool)properties["AuthNTLM"];
            newDE.Properties["ContentIndexed"][0] = (bool)properties["ContentIndexed"];
            //启用默认内容
            newDE.Properties["EnableDefaultDoc"][0] = (bool)properties["EnableDefaultDoc"];
            newDE.Properties["EnableDirBrowsing"][0] = (bool)properties["EnableDirBrowsing"];
            newDE.Properties["AccessSSL"][0] = (bool)properties["AccessSSL"];
            newDE.Properties["AccessScript"][0] = (bool)properties["AccessScript"];
            //默认文档
            newDE.Properties["DefaultDoc"][0] = properties["DefaultDoc"].ToString();
            //本地路径
            newDE.Properties["Path"][0] = properties["Path"].ToString();
            //应用程序隔离
            newDE.Properties["AppIsolated"][0] = (int)properties["AppIsolated"];
            newDE.Properties["AppFriendlyName"][0] = properties["AppFriendlyName"].ToString();
            newDE.Properties["AccessFlags"][0] = (int)properties["AccessFlags"];
            // Nothing is committed here. Every caller runs CommitChanges on the node or its site
            // afterwards.
            newDE.Properties["FrontPageWeb"][0] = (int)properties["FrontPageWeb"];
        }

        /// <summary>
        /// 是否存在虚拟目录
        /// </summary>
        /// <param name="webSite">站点名称</param>
        /// <param name="virDirName">虚拟目录名称</param>
        /// <returns>是否存在虚拟目录</returns>
        public static bool GetVirtualDir(string webSite, string virDirName)
        {
            bool haveVirDir = false;
            if (SIIisHelper.GetIISVersion() >= 7)
            {
                ServerManager iisManager = new ServerManager();
                // On IIS 7 an unknown site makes Sites[webSite] null and this lookup throws, while
                // the IIS 6 branch below returns false for an unknown site.
                Microsoft.Web.Administration.Application application = iisManager.Sites[webSite].Applications["/" + virDirName];
                if (application != null)
                {
                    haveVirDir = true;
                }
            }
            else
            {
                using (DirectoryEntry siteDE = GetWebSiteInfo(webSite))
                {
                    if (siteDE != null)
                    {
                        // RefreshCache loads the Root node's current metabase values before its
                        // children are scanned.
                        siteDE.RefreshCache();
                        foreach (DirectoryEntry subDE in siteDE.Children)
                        {
                            // Only virtual directory children count, and the name match is
                            // case-sensitive.
                            if (subDE.SchemaClassName == "IIsWebVirtualDir" && subDE.Name == virDirName)
                            {
                                haveVirDir = true;
                                break;
                            }
                        }
                    }
                }
            }
            return haveVirDir;
        }

        /// <summary>
        /// 获取网站名称与编号
        /// </summary>
        /// <param name="webServer">结果集webServer</param>
        private static void GetWebSiteInfo(ref Hashtable webServer)
        {
            // Only IIsWebServer children are collected; other W3SVC children such as AppPools are
            // skipped.
            DirectoryEntries subDEs = iisDE.Children;
            foreach (DirectoryEntry subDE in subDEs)
            {
                if (subDE.SchemaClassName == "IIsWebServer")
                {
                    webServer.Add(subDE.Properties["ServerComment"].Value.ToString(), subDE.Name);
                }
            }
        }

        /// <summary>
        /// 获取网站的DirectoryEntry
        /// </summary>
        /// <param name="website">网站名称</param>
        /// <returns>网站的DirectoryEntry</returns>
        private static DirectoryEntry GetWebSiteInfo(string website)
        {
            DirectoryEntry siteDE = null;
            DirectoryEntries subDEs = iisDE.Children;
            foreach (DirectoryEntry subDE in subDEs)
            {
                // Matches the display name exactly and case-sensitively, and returns the Root
                // directory of the first match, or null when no site matches.
                if (subDE.SchemaClassName == "IIsWebServer" && subDE.Properties["ServerComment"].Value.ToString() == website)
                {
                    siteDE = subDE.Children.Find("Root", "IIsWebVirtualDir");
                    break;
                }
            }
            return siteDE;
        }


        public static int GetWebSiteInfo(int port)
        {
            // Starting at 1 makes an empty W3SVC yield id 1.
            int nmax = 1;
            int nindex = 1;
            DirectoryEntries subDEs = iisDE.Children;
            foreach (DirectoryEntry subDE in subDEs)
            {
                SILogger.WriteLog("subDE.SchemaClassName:" + subDE.SchemaClassName);
                if (subDE.SchemaClassName == "IIsWebServer")
                {
                    SILogger.WriteLog("查看网站信息IIsWebServer.Name:" + subDE.Name);
                    SILogger.WriteLog("查看网站信息ServerComment:" + subDE.Properties["ServerComment"].Value.ToString());

                    // Site nodes are named by their numeric id, so the name converts to int; a
                    // non-numeric name would throw FormatException. Example: ids 1, 2 and 5 give
                    // nmax 6, because the result is the highest id plus one and gaps are not
                    // refilled.
                    nindex = Convert.ToInt32(subDE.Name);
                    if (nindex >= nmax)
                    {
                        nmax = nindex + 1;
                    }
                    string bindings = null;
                    try
                    {
                        // A site without ServerBindings throws on [0]; that is logged, bindings
                        // stays null and never matches the port.
                        bindings = subDE.Properties["ServerBindings"][0].ToString();
                    }
                    catch (Exception ex)
                    {
                        SILogger.WriteLog("查看网站信息ServerComment:" + subDE.Properties["ServerComment"].Value.ToString() + ex.Message);
                    }
                    // Only the first binding is compared, as the exact string ":port:". A binding
                    // with an IP address or host header does not match even on the same port.
                    if (bindings == ":" + port + ":")
                    {
                        throw new Exception("已经存在端口号为" + port + "的站点。");
                    }


                }
            }
            SILogger.WriteLog("查看网站信息返回值：" + nmax.ToString());
            return nmax;
        }


        /// <summary>
        /// 判断是否存在此IIS WEB站点
        /// </summary>
        /// <param name="siteName">WEB站点名称</param>
        /// <returns>存在返回True</returns>
        public static bool IsWebsiteExist(string siteName)
        {
            try
            {
                if (SIIisHelper.GetIISVersion() >= 7)
                {
                    ServerManager iisManager = new ServerManager();
                    foreach (Site siteDe in iisManager.Sites)
                    {
                        // On IIS 7 the match trims siteName and ignores case; the IIS 6 branch
                        // below compares the exact ServerComment.
                        if (siteDe.Name.ToLower().Equals(siteName.Trim().ToLower()))
                            return true;
                    }
                }
                else
                {
                    DirectoryEntry iisRoot = new DirectoryEntry("IIS://localhost/W3SVC");
                    foreach (DirectoryEntry siteDe in iisRoot.Children)
                    {
                        if (siteDe.SchemaClassName == "IIsWebServer" && siteDe.Properties["ServerComment"][0].ToString() == siteName)
                            return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 判断是否存在此IIS WEB站点
        /// </summary>
        /// <param name="siteName">WEB站点名称</param>
        /// <returns>存在返回True</returns>
        public static bool IsWebsiteExist(string siteName, out int port)
        {
            try
            {
                // port stays 0 whenever no ADSI site matches, even if the method returns true.
                port = 0;
                bool siteExist = false;
                int iisVersion = SIIisHelper.GetIISVersion();
                if (iisVersion >= 7)
                {
                    ServerManager iisManager = new ServerManager();

                    foreach (Site siteDe in iisManager.Sites)
                    {
                        if (siteDe.Name.ToLower().Equals(siteName.Trim().ToLower()))
                        {
                            siteExist = true;
                        }
                    }
                }
                // On IIS 7 a name match also runs the ADSI scan, only to read the port. That scan
                // compares the name exactly, so a site matched there without regard to case can
                // return true with port 0.
                if (iisVersion < 7 || siteExist)
                {
                    DirectoryEntry iisRoot = new DirectoryEntry("IIS://localhost/W3SVC");
                    foreach (DirectoryEntry siteDe in iisRoot.Children)
                    {
                        if (siteDe.SchemaClassName == "IIsWebServer" && siteDe.Properties["ServerComment"][0].ToString() == siteName)
                        {
                            siteExist = true;
                            // ServerBindings has the form "ip:port:host", so ":8080:" splits into
                            // "", "8080" and "", and element [1] gives 8080.
                            port = Convert.ToInt32(siteDe.Properties["ServerBindings"][0].ToString().Split(':')[1]);
                        }
                    }
                }
                return siteExist;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static void StopIIS()
        {
            // Stops the whole W3SVC service through net stop, affecting every site on the machine;
            // StartIIS below is its counterpart.
            SIRunEXE.RunCmd("net stop w3svc");
        }

        public static void StartIIS()
        {
            SIRunEXE.RunCmd("net start w3svc");
        }

        /// <summary>
        /// 根据网站名、应用程序名和物理路径获取应用程序池名称
        /// </summary>
        /// <param name="webSiteName">网站名称</param>
        /// <param name="appName">应用程序名称</param>
        /// <param name="installPath">物理路径</param>
        public static string GetAppPoolName(string webSiteName, string appName, string installPath, ref string error)
        {
            // Returns the pool name or an empty string, and reports problems through error instead
            // of throwing.
            string result = string.Empty;
            try
            {
                if (SIIisHelper.GetIISVersion() >= 7)
                {
                    ServerManager iisManager = new ServerManager();
                    foreach (Site siteDe in iisManager.Sites)
                    {
                        if (siteDe.Name.ToLower().Equals(webSiteName.Trim().ToLower()))
                        {
                            Microsoft.Web.Administration.Application application = siteDe.Applications["/" + appName];
                            if (application == null)
                            {
                                error = string.Format("无法找到站点{0}", appName);
                            }
                            else
                            {
                                VirtualDirectoryCollection virDirs = application.VirtualDirectories;
                                // The application's first virtual directory must contain
                                // installPath as a substring, ignoring case. For example,
                                // installPath "D:\Soft" matches "d:\soft\web". Otherwise result
                                // stays empty and no error is set.
                                if (virDirs.Count > 0 && virDirs[0].PhysicalPath.ToLower().IndexOf(installPath.ToLower()) != -1)
                                {
                                    result = application.ApplicationPoolName;
                                    return result;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The IIS 6 branch ignores webSiteName and installPath. It scans every site,
                    // and since the loop does not stop, the last site holding an application named
                    // appName supplies the AppPoolId.
                    DirectoryEntry entry = new DirectoryEntry("IIS://localhost/W3SVC");
                    foreach (DirectoryEntry child in entry.Children)
                    {
                        //只遍历到名为“W3SVC”的节点为之
                        if (child.SchemaClassName == "IIsWebServer")
                        {
                            DirectoryEntries dirs = child.Children;
                            if (dirs == null)
                            {
                                return result;
                            }
                            DirectoryEntry root = dirs.Find("ROOT");
                            if (root != null)
                            {
                                DirectoryEntries apps = root.Children;
                                DirectoryEntry app = apps.Find(appName);
                                if (app != null)
                                {
                                    result = app.Properties["AppPoolId"].Value.ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures become error text and an empty result.
                error = ex.Message;
                return string.Empty;
            }
            return result;
        }

        #region 停止应用程序池
        /// <summary>
        /// 停止应用程序池
        /// </summary>
        /// <param name="name">应用程序池名称</param>
        public static bool StopApplicationPool(string name, ref string error)
        {
            // The return value is decided from error at the end, so callers must pass an empty or
            // null error; any text already in it makes the method return false.
            try
            {
                if (SIIisHelper.GetIISVersion() >= 7)
                {
                    ServerManager iisManager = new ServerManager();
                    Microsoft.Web.Administration.ApplicationPool pool = iisManager.ApplicationPools[name];
                    if (pool == null)
                    {
                        error = string.Format("无法获取到应用程序池{0}!", name);
                        return false;
                    }
                    ObjectState state = pool.State;
                    // Stop is requested only when the pool is neither stopped nor stopping, and
                    // the state it returns is then checked. Stopping counts as success.
                    if (state != ObjectState.Stopped && state != ObjectState.Stopping)
                    {
                        state = pool.Stop();
                    }
                    if (state != ObjectState.Stopped && state != ObjectState.Stopping)
                    {
                        error = string.Format("无法停止应用程序池{0}!", name);
                    }
                }
                else
                {
                    DirectoryEntry entry = new DirectoryEntry(@"IIS://localhost/W3SVC/AppPools");
                    foreach (DirectoryEntry de in entry.Children)
                    {
                        // On IIS 6, if no pool has this name, the loop ends without an error and
                        // the method returns true.
                        if (de.Name == name)
                        {
                            de.Invoke("Stop", null);
                            entry.CommitChanges();
                            entry.Close();
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 获取网站端口
        public static int SitePort(string name)
        {
            try
            {
                // Returns the first binding's port, or 8688 when nothing is found, a site has no
                // bindings or any call throws. An unknown IIS 7 site makes Sites[name] null, and
                // that exception is caught here.
                if (SIIisHelper.GetIISVersion() >= 7)
                {
                    ServerManager serverMgr = new ServerManager();
                    Site site = serverMgr.Sites[name];
                    foreach (Microsoft.Web.Administration.Binding sb in site.Bindings)
                    {
                        return sb.EndPoint.Port;
                    }

                }
                else
                {
                    DirectoryEntry entry = new DirectoryEntry(@"IIS://localhost/W3SVC");
                    foreach (DirectoryEntry de in entry.Children)
                    {
                        if (de.SchemaClassName.Equals("iiswebserver", StringComparison.OrdinalIgnoreCase))
                        {
                            // Unlike the other lookups, this one ignores case in both the schema
                            // class and the site name.
                            if (de.Properties["ServerComment"].Value.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                            {
                                string bindingInfo = de.Properties["ServerBindings"].Value.ToString();
                                // "ip:port:host" is split on ':' and the middle element is parsed;
                                // a parse failure falls through to the 8688 fallback.
                                bindingInfo = bindingInfo.Split(':')[1];
                                return int.Parse(bindingInfo);


                            }
                        }
                    }
                }
                return 8688;
            }
            catch (Exception)
            {
                return 8688;
            }
        }
        #endregion

        #region 启动应用程序池
        /// <summary>
        ///  启动应用程序池
        /// </summary>
        /// <param name="name"></param>
        public static bool StartApplicationPool(string name, ref string error)
        {
            try
            {
                if (SIIisHelper.GetIISVersion() >= 7)
                {
                    ServerManager iisManager = new ServerManager();
                    Microsoft.Web.Administration.ApplicationPool pool = iisManager.ApplicationPools[name];
                    if (pool == null)
                    {
                        error = string.Format("无法获取到应用程序池{0}!", name);
                        return false;
                    }
                    // Start is called without first checking the state, and Started or Starting in
                    // the returned state counts as success.
                    ObjectState state = pool.Start();
                    if (state != ObjectState.Started && state != ObjectState.Starting)
                    {
                        error = string.Format("无法启动应用程序池{0}!", name);
                    }
                }
                else
                {
                    DirectoryEntry entry = new DirectoryEntry(@"IIS://localhost/W3SVC/AppPools");
                    foreach (DirectoryEntry de in entry.Children)
                    {
                        // As in StopApplicationPool, an IIS 6 pool name that matches nothing
                        // returns true, and the same rule applies: error must be empty on entry
                        // for true to be returned.
                        if (de.Name == name)
                        {
                            de.Invoke("Start", null);
                            entry.CommitChanges();
                            entry.Close();
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
