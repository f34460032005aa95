/*
 * Checks the API help pages built from the service's own configuration. The index lists each route
 * as method plus relative path. A route id written as method and path joined by dashes opens that
 * route's detail model. An unknown id falls back to the Error view with no model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Mvc;
using BrilaTro.WebAPI;
using BrilaTro.WebAPI.Areas.HelpPage;
using BrilaTro.WebAPI.Areas.HelpPage.Controllers;
using BrilaTro.WebAPI.Areas.HelpPage.Models;
using Xunit;

namespace BrilaTro.Tests
{
    public class HelpPageTests
    {
        // The help controller over the service's own routes and help-page samples, as the site
        // sets them up.
        private static HelpController NewHelpController()
        {
            // Both registrations run before EnsureInitialized, so the configuration handed to the
            // controller already holds the routes and the help-page settings.
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            HelpPageConfig.Register(config);
            config.EnsureInitialized();
            return new HelpController(config);
        }

        [Fact]
        public void IndexListsTheRoutes()
        {
            var result = (ViewResult)NewHelpController().Index();
            var apis = ((IEnumerable<ApiDescription>)result.Model).Select(a => a.HttpMethod.Method + " " + a.RelativePath).ToList();
            Assert.Contains("POST api/SalesOrder/Create", apis);
            Assert.Contains("POST api/OtherInDoc/Approve", apis);
        }

        [Fact]
        public void ApiShowsOneRouteWithItsRequestBodyType()
        {
            // The id joins method and path with dashes, so POST-api-SalesOrder-Create names POST
            // api/SalesOrder/Create. An empty ViewName means MVC renders the action's default
            // view.
            var result = (ViewResult)NewHelpController().Api("POST-api-SalesOrder-Create");
            var model = (HelpPageApiModel)result.Model;
            Assert.Equal("", result.ViewName);
            Assert.Equal("api/SalesOrder/Create", model.ApiDescription.RelativePath);
            Assert.Equal(typeof(object), model.RequestModelDescription.ModelType);
            Assert.Contains(model.SampleRequests.Keys, k => k.MediaType == "application/bson");
        }

        [Fact]
        public void ApiWithAnUnknownIdShowsTheErrorView()
        {
            var result = (ViewResult)NewHelpController().Api("POST-api-NoSuchDoc-Create");
            Assert.Equal("Error", result.ViewName);
            Assert.Null(result.Model);
        }
    }
}
