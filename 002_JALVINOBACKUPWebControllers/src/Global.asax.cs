/*
 * Registers the Web API routes once at application start through WebApiConfig.Register.
 */
using System.Web.Http;

namespace JALVINO.BACKUP.Web
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
