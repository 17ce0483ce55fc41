/*
 * success starts true, so a caller sets only message on success; the generic form adds a typed
 * data payload.
 */
namespace JALVINO.BACKUP.Application
{
    /// <summary>
    /// 通用响应
    /// </summary>
    public class CommonResponse
    {
        public bool success { get; set; } = true;

        public string message { get; set; }
    }

    /// <summary>
    /// 带数据的通用响应
    /// </summary>
    public class CommonResponse<T> : CommonResponse
    {
        public T data { get; set; }
    }
}
