/*
 * Three settable strings; Client and Action have the same shape as the two strings
 * BackupAppService's client constructor takes.
 */
namespace JALVINO.BACKUP.Application
{
    /// <summary>
    /// 客户端请求：客户端编号、操作及请求内容(JSON)
    /// </summary>
    public class RequestContext
    {
        public string Client { get; set; }

        public string Action { get; set; }

        public string Content { get; set; }
    }
}
