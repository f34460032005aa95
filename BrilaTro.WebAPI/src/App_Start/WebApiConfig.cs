using System.Web.Http;

namespace BrilaTro.WebAPI
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Every route of the service is an attribute on a ValuesController action; the
            // template's default route lets Web API itself answer an unknown api/ path.
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }
}
