/*
 * Runs the Web API's routes in process: NewClient registers WebApiConfig on a fresh
 * HttpConfiguration and wraps it in an HttpServer, so each request goes through the full pipeline
 * with no network listener. One test checks that a path matching no route gets the framework's own
 * 404 text. The other collects every RouteAttribute template on ValuesController's public methods
 * and posts each one an empty JSON array and then a JSON object.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using BrilaTro.WebAPI;
using BrilaTro.WebAPI.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    public class RouteTests
    {
        /// <summary>
        /// Each call builds its own configuration, so no route table is shared between tests.
        /// </summary>
        private static HttpClient NewClient()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config));
        }

        [Fact]
        public void UnknownRouteAnswersWebApiNotFound()
        {
            using (var client = NewClient())
            {
                // NoSuchDoc matches no template, so the 404 and its text come from Web API itself
                // rather than from any action.
                var response = client.PostAsync("http://localhost/api/NoSuchDoc/Create", new StringContent("[]")).Result;
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Contains("No HTTP resource was found", response.Content.ReadAsStringAsync().Result);
            }
        }

        // Each route reaches exactly one action, whose own checks of an empty or non-list body answer a Result.
        [Fact]
        public void EveryRouteAnswersAnEmptyOrNonListBodyWithItsOwnResult()
        {
            var routes = typeof(ValuesController).GetMethods()
                .SelectMany(m => m.GetCustomAttributes<RouteAttribute>()).Select(r => r.Template).ToList();
            // Pins the count, so adding or removing a Route attribute fails here until this number
            // is changed too.
            Assert.Equal(135, routes.Count);
            // Every template must be unique; a duplicate would shrink the Distinct count below
            // 135.
            Assert.Equal(routes.Count, routes.Distinct().Count());
            using (var client = NewClient())
            {
                foreach (var route in routes)
                {
                    var response = client.PostAsync("http://localhost/" + route, new StringContent("[]", System.Text.Encoding.UTF8, "application/json")).Result;
                    var body = response.Content.ReadAsStringAsync().Result;
                    // The route and the body go into the failure message so a failure names the
                    // route that broke.
                    Assert.True(response.StatusCode == HttpStatusCode.OK, route + ": " + body);
                    Assert.False((bool)JObject.Parse(body)["Success"], route + ": " + body);
                    // A body that is not a list stops at the JSON check, before the data layer.
                    body = client.PostAsync("http://localhost/" + route, new StringContent("{\"WorkPoint\":\"001_2024\"}", System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
                    Assert.Equal("JSON格式不正确！", (string)JObject.Parse(body)["Message"]);
                }
            }
        }
    }
}
