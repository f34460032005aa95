using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using BrilaTro.WebAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrilaTro.Tests
{
    /// <summary>
    /// The service as a client meets it: the project's own WebApiConfig in an in-process
    /// HttpServer, posting a JSON array and reading the Result, and the ERP database behind it.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// BRILATRO_URL (e.g. http://127.0.0.1:8080/) runs the tests against the service started by
        /// scripts/start instead, the tests built with TestPort=14330: see README.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("BRILATRO_URL");

        private static readonly HttpClient client = NewClient();

        private static HttpClient NewClient()
        {
            if (Url != null) return new HttpClient { BaseAddress = new Uri(Url) };
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config));
        }

        /// <summary>POSTs the documents as JSON to a route and returns its Result.</summary>
        public static JObject Post(string route, object documents)
        {
            var content = new StringContent(JsonConvert.SerializeObject(documents), Encoding.UTF8, "application/json");
            var response = client.PostAsync(Url == null ? "http://localhost/" + route : route, content).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Reads rows from a catalog of the stand-in.</summary>
        public static DataTable Query(string catalog, string sql)
        {
            var table = new DataTable();
            using (var adapter = new SqlDataAdapter(sql, StandIn.ConnectionString(catalog)))
            {
                adapter.Fill(table);
            }
            return table;
        }
    }
}
