/*
 * At startup, loads log4net settings from config, registers MVC areas, then Web API routes.
 */
using System.Web.Http;
using System.Web.Mvc;

namespace BrilaTro.WebAPI
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
