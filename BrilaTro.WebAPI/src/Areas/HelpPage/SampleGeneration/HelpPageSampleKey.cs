/*
 * Serves as the dictionary key for the sample generator's lookups. Two keys are equal when the
 * media type, direction, controller, action and the set of parameter names all match, with names
 * compared ignoring case. The hash is built to agree with Equals, so a lookup finds its entry
 * whatever the letter case or the order of the parameter names.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace BrilaTro.WebAPI.Areas.HelpPage.SampleGeneration
{
    /// <summary>
    /// The key of a sample or of an actual body type: media type (none for a type), direction,
    /// controller, action and parameter names. "*" stands for any controller, action or
    /// parameter list. Names compare case-insensitively; parameter names in any order.
    /// </summary>
    public class HelpPageSampleKey
    {
        /// <summary>
        /// The shared constructor runs first and the media type is set after it; the four-argument
        /// form leaves MediaType null, which keeps keys for actual body types apart from keys for
        /// samples.
        /// </summary>
        public HelpPageSampleKey(MediaTypeHeaderValue mediaType, SampleDirection sampleDirection, string controllerName, string actionName, IEnumerable<string> parameterNames)
            : this(sampleDirection, controllerName, actionName, parameterNames)
        {
            MediaType = mediaType;
        }

        public HelpPageSampleKey(SampleDirection sampleDirection, string controllerName, string actionName, IEnumerable<string> parameterNames)
        {
            SampleDirection = sampleDirection;
            ControllerName = controllerName;
            ActionName = actionName;
            // Copying the names into a case-insensitive set drops duplicates and order, so
            // ["id","Code"] and ["code","ID","id"] make equal keys; "*" is only a one-element set
            // matched literally.
            ParameterNames = new HashSet<string>(parameterNames, StringComparer.OrdinalIgnoreCase);
        }

        public MediaTypeHeaderValue MediaType { get; private set; }

        public SampleDirection SampleDirection { get; private set; }

        public string ControllerName { get; private set; }

        public string ActionName { get; private set; }

        public HashSet<string> ParameterNames { get; private set; }

        public override bool Equals(object obj)
        {
            HelpPageSampleKey other = obj as HelpPageSampleKey;
            // The static object.Equals lets two null media types match; otherwise
            // MediaTypeHeaderValue's own equality decides.
            return other != null
                && Equals(MediaType, other.MediaType)
                && SampleDirection == other.SampleDirection
                && String.Equals(ControllerName, other.ControllerName, StringComparison.OrdinalIgnoreCase)
                && String.Equals(ActionName, other.ActionName, StringComparison.OrdinalIgnoreCase)
                && ParameterNames.SetEquals(other.ParameterNames);
        }

        public override int GetHashCode()
        {
            // XOR ignores the order of its parts, so the names' hashes agree with SetEquals, and
            // the ignore-case hashes agree with the ignore-case comparisons. Controller and action
            // names must not be null here, since the comparer's GetHashCode throws on null.
            int hashCode = SampleDirection.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(ControllerName) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(ActionName);
            if (MediaType != null)
            {
                hashCode ^= MediaType.GetHashCode();
            }

            foreach (string parameterName in ParameterNames)
            {
                hashCode ^= StringComparer.OrdinalIgnoreCase.GetHashCode(parameterName);
            }

            return hashCode;
        }
    }
}
