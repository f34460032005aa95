using System.Web.Http;

namespace BrilaTro.WebAPI
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Every route of the service is an attribute on a ValuesController action.
            config.MapHttpAttributeRoutes();
        }
    }
}
