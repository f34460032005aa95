/*
 * Registers the HelpPage area: one route sends Help/{action}/{apiId} to the help controller, with
 * Index as the default action and apiId optional, and then the help samples are added to the
 * global Web API configuration.
 */
namespace BrilaTro.WebAPI.Areas.HelpPage
{
    using System.Net.Http.Headers;
    using System.Web.Http;
    using System.Web.Mvc;

    public class HelpPageAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "HelpPage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = UrlParameter.Optional });
            
            HelpPageConfig.Register(GlobalConfiguration.Configuration);
        }
    }
}
