using System.Net;
using System.Net.Http;
using System.Web.Http;
using BrilaTro.WebAPI;
using Xunit;

namespace BrilaTro.Tests
{
    public class RouteTests
    {
        [Fact]
        public void UnknownRouteAnswersWebApiNotFound()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            using (var client = new HttpClient(new HttpServer(config)))
            {
                var response = client.PostAsync("http://localhost/api/NoSuchDoc/Create", new StringContent("[]")).Result;
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Contains("No HTTP resource was found", response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
