namespace BrilaTro.WebAPI.Areas.HelpPage
{
    using System.Net.Http.Headers;
    using System.Web;
    using System.Web.Http;
    using BrilaTro.WebAPI.Areas.HelpPage.Controllers;
    using BrilaTro.WebAPI.Areas.HelpPage.ModelDescriptions;
    using BrilaTro.WebAPI.Areas.HelpPage.Models;
    using BrilaTro.WebAPI.Areas.HelpPage.SampleGeneration;

    /// <summary>
    /// Use this class to customize the Help Page.
    /// For example you can set a custom <see cref="System.Web.Http.Description.IDocumentationProvider"/> to supply the documentation
    /// or you can provide the samples for the requests/responses.
    /// </summary>
    public static class HelpPageConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Adds a request sample for application/bson to every action. A binary body cannot be
            // shown on the page, so a text note is displayed in its place.
            config.SetSampleForMediaType(
                new TextSample("Binary JSON content. See http://bsonspec.org for details."),
                new MediaTypeHeaderValue("application/bson"));
        }
    }
}
