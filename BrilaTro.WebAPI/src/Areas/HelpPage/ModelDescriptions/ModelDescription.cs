/*
 * Names a body type for the help page, writing a generic type in angle-bracket form with each of
 * its arguments named the same way; ModelType and Name are both fixed at construction.
 */
using System;
using System.Linq;

namespace BrilaTro.WebAPI.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// A body type as the help page names it, e.g. "List&lt;LANTAVIASalesOrder&gt;".
    /// </summary>
    public class ModelDescription
    {
        public ModelDescription(Type modelType)
        {
            ModelType = modelType;
            Name = GetName(modelType);
        }

        public Type ModelType { get; private set; }

        public string Name { get; private set; }

        private static string GetName(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.Name;
            }

            // The name is cut at the backtick and the arguments recurse, so Dictionary<string,
            // List<int>> becomes "Dictionary<String, List<Int32>>".
            string name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "<" + String.Join(", ", type.GetGenericArguments().Select(GetName)) + ">";
        }
    }
}
