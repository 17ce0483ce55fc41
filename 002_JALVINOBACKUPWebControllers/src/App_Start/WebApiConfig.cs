/*
 * Maps api/{controller}/{action} with no id segment or defaults, so every URL must name both the
 * controller and the action method.
 */
using System.Web.Http;

namespace JALVINO.BACKUP.Web
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
        }
    }
}
