/*
 * One row per client; connstr is the connection string BackupAppService switches to, client is
 * AddSetting's conflict key, and id comes from the database because the insert leaves it out.
 */
namespace JALVINO.BACKUP.Application
{
    /// <summary>
    /// 系统配置：客户端及其容灾数据库连接字符串
    /// </summary>
    public class t_sys_system
    {
        public int id { get; set; }

        public string client { get; set; }

        public string name { get; set; }

        public string connstr { get; set; }
    }
}
