/*
 * Builds one API's help page model in the constructor. The sample generator supplies the request
 * and response body types, each wrapped in a ModelDescription, and the samples for both
 * directions; nothing changes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http.Description;
using BrilaTro.WebAPI.Areas.HelpPage.ModelDescriptions;
using BrilaTro.WebAPI.Areas.HelpPage.SampleGeneration;

namespace BrilaTro.WebAPI.Areas.HelpPage.Models
{
    /// <summary>
    /// The model of one API's page: the API, its request and response body types (null when
    /// unknown) and the samples set for it.
    /// </summary>
    public class HelpPageApiModel
    {
        public HelpPageApiModel(ApiDescription apiDescription, HelpPageSampleGenerator sampleGenerator)
        {
            ApiDescription = apiDescription;
            RequestModelDescription = Describe(sampleGenerator.ResolveType(apiDescription, SampleDirection.Request));
            ResponseModelDescription = Describe(sampleGenerator.ResolveType(apiDescription, SampleDirection.Response));
            // GetSamples resolves the body type again by itself, so a type mapped in
            // ActualHttpMessageTypes decides both the description and which samples are picked by
            // type.
            SampleRequests = sampleGenerator.GetSamples(apiDescription, SampleDirection.Request);
            SampleResponses = sampleGenerator.GetSamples(apiDescription, SampleDirection.Response);
        }

        public ApiDescription ApiDescription { get; private set; }

        public ModelDescription RequestModelDescription { get; private set; }

        public ModelDescription ResponseModelDescription { get; private set; }

        public IDictionary<MediaTypeHeaderValue, object> SampleRequests { get; private set; }

        public IDictionary<MediaTypeHeaderValue, object> SampleResponses { get; private set; }

        /// <summary>
        /// A null type gives a null description, because ModelDescription reads the type's name and
        /// cannot take null.
        /// </summary>
        private static ModelDescription Describe(Type type)
        {
            return type == null ? null : new ModelDescription(type);
        }
    }
}
