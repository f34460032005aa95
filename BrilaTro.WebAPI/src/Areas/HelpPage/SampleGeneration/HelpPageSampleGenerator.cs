using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http.Description;

namespace BrilaTro.WebAPI.Areas.HelpPage.SampleGeneration
{
    /// <summary>
    /// Holds the samples and actual body types set through HelpPageConfigurationExtensions and
    /// picks the ones that apply to an API. It makes no samples of its own.
    /// </summary>
    public class HelpPageSampleGenerator
    {
        public HelpPageSampleGenerator()
        {
            ActionSamples = new Dictionary<HelpPageSampleKey, object>();
            SampleObjects = new Dictionary<KeyValuePair<MediaTypeHeaderValue, Type>, object>();
            ActualHttpMessageTypes = new Dictionary<HelpPageSampleKey, Type>();
        }

        public IDictionary<HelpPageSampleKey, object> ActionSamples { get; private set; }

        public IDictionary<KeyValuePair<MediaTypeHeaderValue, Type>, object> SampleObjects { get; private set; }

        public IDictionary<HelpPageSampleKey, Type> ActualHttpMessageTypes { get; private set; }

        /// <summary>
        /// The body type of the API in that direction: the actual type set for the action, else the
        /// [FromBody] parameter's type (request) or the declared return type (response). Null when
        /// there is no body, or when the action returns an HttpResponseMessage, whose content is
        /// not known from the signature.
        /// </summary>
        public Type ResolveType(ApiDescription api, SampleDirection sampleDirection)
        {
            string controllerName = api.ActionDescriptor.ControllerDescriptor.ControllerName;
            string actionName = api.ActionDescriptor.ActionName;
            IEnumerable<string> parameterNames = api.ParameterDescriptions.Select(p => p.Name);
            Type type;
            if (ActualHttpMessageTypes.TryGetValue(new HelpPageSampleKey(sampleDirection, controllerName, actionName, parameterNames), out type)
                || ActualHttpMessageTypes.TryGetValue(new HelpPageSampleKey(sampleDirection, controllerName, actionName, new[] { "*" }), out type))
            {
                return type;
            }

            if (sampleDirection == SampleDirection.Request)
            {
                ApiParameterDescription body = api.ParameterDescriptions.FirstOrDefault(p => p.Source == ApiParameterSource.FromBody);
                return body == null ? null : body.ParameterDescriptor.ParameterType;
            }

            type = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
            return type == typeof(HttpResponseMessage) ? null : type;
        }

        /// <summary>
        /// The samples of the API in that direction, by media type. For each media type the sample
        /// set for the action with these parameter names wins over the one set for the action, and
        /// that over the one set for every action; a sample set for the body type fills a media
        /// type left without one.
        /// </summary>
        public IDictionary<MediaTypeHeaderValue, object> GetSamples(ApiDescription api, SampleDirection sampleDirection)
        {
            string controllerName = api.ActionDescriptor.ControllerDescriptor.ControllerName;
            string actionName = api.ActionDescriptor.ActionName;
            IEnumerable<string> parameterNames = api.ParameterDescriptions.Select(p => p.Name);
            Dictionary<MediaTypeHeaderValue, object> samples = new Dictionary<MediaTypeHeaderValue, object>();
            foreach (MediaTypeHeaderValue mediaType in ActionSamples.Keys.Where(k => k.SampleDirection == sampleDirection).Select(k => k.MediaType).Distinct())
            {
                object sample;
                if (ActionSamples.TryGetValue(new HelpPageSampleKey(mediaType, sampleDirection, controllerName, actionName, parameterNames), out sample)
                    || ActionSamples.TryGetValue(new HelpPageSampleKey(mediaType, sampleDirection, controllerName, actionName, new[] { "*" }), out sample)
                    || ActionSamples.TryGetValue(new HelpPageSampleKey(mediaType, sampleDirection, "*", "*", new[] { "*" }), out sample))
                {
                    samples.Add(mediaType, sample);
                }
            }

            Type type = ResolveType(api, sampleDirection);
            foreach (KeyValuePair<KeyValuePair<MediaTypeHeaderValue, Type>, object> sampleObject in SampleObjects)
            {
                if (sampleObject.Key.Value == type && !samples.ContainsKey(sampleObject.Key.Key))
                {
                    samples.Add(sampleObject.Key.Key, sampleObject.Value);
                }
            }

            return samples;
        }
    }
}
