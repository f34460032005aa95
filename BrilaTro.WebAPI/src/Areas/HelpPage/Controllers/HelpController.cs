/*
 * Serves the MVC help pages: Index lists every action the Web API explorer reports, and Api shows
 * one action, found by its friendly id through GetHelpPageApiModel.
 */
using System;
using System.Web.Http;
using System.Web.Mvc;
using BrilaTro.WebAPI.Areas.HelpPage.Models;

namespace BrilaTro.WebAPI.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The controller that will handle requests for the help page.
    /// </summary>
    public class HelpController : Controller
    {
        /// <summary>
        /// The parameterless constructor uses the global Web API configuration, the same one the
        /// area registration fills with help samples.
        /// </summary>
        public HelpController()
            : this(GlobalConfiguration.Configuration)
        {
        }

        public HelpController(HttpConfiguration config)
        {
            Configuration = config;
        }

        public HttpConfiguration Configuration { get; private set; }

        public ActionResult Index()
        {
            ViewBag.DocumentationProvider = Configuration.Services.GetDocumentationProvider();
            return View(Configuration.Services.GetApiExplorer().ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            if (!String.IsNullOrEmpty(apiId))
            {
                HelpPageApiModel apiModel = Configuration.GetHelpPageApiModel(apiId);
                if (apiModel != null)
                {
                    return View(apiModel);
                }
            }

            // A blank id and an id that no action matches both end on the Error view.
            return View("Error");
        }
    }
}
