using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Runtime;
using System.Web.Http;
using BrilaTro.WebAPI.Areas.HelpPage.ModelDescriptions;
using BrilaTro.WebAPI.Areas.HelpPage.Models;
using BrilaTro.WebAPI.Areas.HelpPage.SampleGeneration;

namespace BrilaTro.WebAPI.Areas.HelpPage
{
    /// <summary>
    /// Contains extension methods for <see cref="HttpConfiguration"/> class for setting up
    /// custom samples for the Help Page.
    /// </summary>
    public static class HelpPageConfigurationExtensions
    {
        private const string ApiModelPrefix = "MS_HelpPageApiModel_";

        /// <summary>
        /// Sets the sample request directly for the specified media type and action.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="sample">The sample request.</param>
        /// <param name="mediaType">The media type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetSampleRequest(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType, string controllerName, string actionName)
        {
            // This overload passes "*" for the parameter names. It therefore registers under a
            // different key from the params overload below, even for the same controller and
            // action.
            config.GetHelpPageSampleGenerator().ActionSamples.Add(
                new HelpPageSampleKey(mediaType, SampleDirection.Request, controllerName, actionName, parameterNames: new[] { "*" }), sample);
        }

        /// <summary>
        /// Sets the sample request directly for the specified media type and action with parameters.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="sample">The sample request.</param>
        /// <param name="mediaType">The media type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="parameterNames">The parameter names.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetSampleRequest(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType, string controllerName, string actionName, params string[] parameterNames)
        {
            // The sample is keyed by media type, direction, controller, action and exactly the
            // parameter names given.
            config.GetHelpPageSampleGenerator().ActionSamples.Add(
                new HelpPageSampleKey(mediaType, SampleDirection.Request, controllerName, actionName, parameterNames),
                sample);
        }

        /// <summary>
        /// Sets the sample response directly for the specified media type and action.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="sample">The sample response.</param>
        /// <param name="mediaType">The media type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetSampleResponse(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType, string controllerName, string actionName)
        {
            // Response counterpart of the first SetSampleRequest, with the same "*" parameter key.
            config.GetHelpPageSampleGenerator().ActionSamples.Add(
                new HelpPageSampleKey(mediaType, SampleDirection.Response, controllerName, actionName, parameterNames: new[] { "*" }), sample);
        }

        /// <summary>
        /// Sets the sample response directly for the specified media type and action with parameters.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="sample">The sample response.</param>
        /// <param name="mediaType">The media type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="parameterNames">The parameter names.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetSampleResponse(
            this HttpConfiguration config,
            object sample,
            MediaTypeHeaderValue mediaType,
            string controllerName,
            string actionName,
            params string[] parameterNames)
        {
            // Keyed by the given parameter names, like the request overload with names.
            config.GetHelpPageSampleGenerator().ActionSamples.Add(
                new HelpPageSampleKey(mediaType, SampleDirection.Response, controllerName, actionName, parameterNames),
                sample);
        }

        /// <summary>
        /// Sets the sample directly for all actions with the specified media type.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="sample">The sample.</param>
        /// <param name="mediaType">The media type.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            // Uses "*" for controller, action and parameters, and registers under
            // SampleDirection.Request only. Responses in this media type get no sample from this
            // call.
            config.GetHelpPageSampleGenerator().ActionSamples.Add(
                new HelpPageSampleKey(mediaType, SampleDirection.Request, controllerName: "*", actionName: "*", parameterNames: new[] { "*" }),
                sample);
        }

        /// <summary>
        /// Sets the sample directly for all actions with the specified type and media type.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="sample">The sample.</param>
        /// <param name="mediaType">The media type.</param>
        /// <param name="type">The parameter type or return type of an action.</param>
        public static void SetSampleForType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType, Type type)
        {
            // This goes into SampleObjects, not ActionSamples. It is keyed by the media type
            // paired with a CLR type, so it is not tied to any controller or action.
            config.GetHelpPageSampleGenerator().SampleObjects.Add(
                new KeyValuePair<MediaTypeHeaderValue, Type>(mediaType, type),
                sample);
        }

        /// <summary>
        /// Specifies the actual type of <see cref="ObjectContent{T}"/> passed to the <see cref="HttpRequestMessage"/> in an action.
        /// The help page will use this information to produce more accurate request samples.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="type">The type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetActualRequestType(this HttpConfiguration config, Type type, string controllerName, string actionName)
        {
            // Keys in ActualHttpMessageTypes carry no media type, so the type given here holds for
            // every media type of that action. It matters for actions whose body type cannot be
            // read from the signature.
            config.GetHelpPageSampleGenerator().ActualHttpMessageTypes.Add(
                new HelpPageSampleKey(SampleDirection.Request, controllerName, actionName, parameterNames: new[] { "*" }),
                type);
        }

        /// <summary>
        /// Specifies the actual type of <see cref="ObjectContent{T}"/> passed to the <see cref="HttpRequestMessage"/> in an action.
        /// The help page will use this information to produce more accurate request samples.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="type">The type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="parameterNames">The parameter names.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetActualRequestType(this HttpConfiguration config, Type type, string controllerName, string actionName, params string[] parameterNames)
        {
            // Same as above, but matched on the exact parameter names given rather than "*".
            config.GetHelpPageSampleGenerator().ActualHttpMessageTypes.Add(
                new HelpPageSampleKey(SampleDirection.Request, controllerName, actionName, parameterNames),
                type);
        }

        /// <summary>
        /// Specifies the actual type of <see cref="ObjectContent{T}"/> returned as part of the <see cref="HttpResponseMessage"/> in an action.
        /// The help page will use this information to produce more accurate response samples.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="type">The type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetActualResponseType(this HttpConfiguration config, Type type, string controllerName, string actionName)
        {
            // Response counterpart: sets the type shown for the response body of that action.
            config.GetHelpPageSampleGenerator().ActualHttpMessageTypes.Add(
                new HelpPageSampleKey(SampleDirection.Response, controllerName, actionName, parameterNames: new[] { "*" }),
                type);
        }

        /// <summary>
        /// Specifies the actual type of <see cref="ObjectContent{T}"/> returned as part of the <see cref="HttpResponseMessage"/> in an action.
        /// The help page will use this information to produce more accurate response samples.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="type">The type.</param>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="parameterNames">The parameter names.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "This only applies to web pages and not Windows applications as this is a Web API help page sample.")]
        public static void SetActualResponseType(this HttpConfiguration config, Type type, string controllerName, string actionName, params string[] parameterNames)
        {
            // Response counterpart keyed by the exact parameter names given.
            config.GetHelpPageSampleGenerator().ActualHttpMessageTypes.Add(
                new HelpPageSampleKey(SampleDirection.Response, controllerName, actionName, parameterNames),
                type);
        }

        /// <summary>
        /// Gets the help page sample generator. It is made on first use and kept in the
        /// configuration's properties.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <returns>The help page sample generator.</returns>
        public static HelpPageSampleGenerator GetHelpPageSampleGenerator(this HttpConfiguration config)
        {
            return (HelpPageSampleGenerator)config.Properties.GetOrAdd(
                typeof(HelpPageSampleGenerator),
                k => new HelpPageSampleGenerator());
        }

        /// <summary>
        /// Gets the model of the API whose friendly id (see GetFriendlyId) is apiDescriptionId.
        /// </summary>
        /// <param name="config">The <see cref="HttpConfiguration"/>.</param>
        /// <param name="apiDescriptionId">The API's friendly id.</param>
        /// <returns>The model, or null when no API has that id.</returns>
        public static HelpPageApiModel GetHelpPageApiModel(this HttpConfiguration config, string apiDescriptionId)
        {
            // A model once made is kept in the configuration's properties under ApiModelPrefix
            // and the id, so samples set after the first view of that page are not shown.
            object model;
            string modelId = ApiModelPrefix + apiDescriptionId;
            if (!config.Properties.TryGetValue(modelId, out model))
            {
                foreach (var apiDescription in config.Services.GetApiExplorer().ApiDescriptions)
                {
                    if (String.Equals(apiDescription.GetFriendlyId(), apiDescriptionId, StringComparison.OrdinalIgnoreCase))
                    {
                        model = new HelpPageApiModel(apiDescription, config.GetHelpPageSampleGenerator());
                        config.Properties.TryAdd(modelId, model);
                        break;
                    }
                }
            }

            return (HelpPageApiModel)model;
        }
    }
}
