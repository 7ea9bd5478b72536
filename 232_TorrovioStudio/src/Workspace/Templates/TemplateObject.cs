using System.Collections.Generic;
using System.Linq;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// The values the user enters for a template: one value a template parameter, read and written by the
    /// parameter's name, straight into the parameter instances it was made from.
    /// </summary>
    public class TemplateObject
    {
        /// <summary>
        /// The name of the parameter that holds the name of what the template creates.
        /// </summary>
        public const string NAME_PARAMETER = "Name";

        private readonly IList<TemplateParameter> mParameters;

        public TemplateObject(IList<TemplateParameter> parameters)
        {
            mParameters = parameters ?? new List<TemplateParameter>();
        }

        /// <summary>
        /// Gets or sets the value of the parameter of the given name; null for a name no parameter has.
        /// </summary>
        public object this[string name]
        {
            get { return Find(name)?.Value; }
            set
            {
                var parameter = Find(name);
                if (parameter != null)
                {
                    parameter.Value = value?.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the value of the Name parameter, null where the template has none.
        /// </summary>
        public string Name => Find(NAME_PARAMETER)?.Value;

        /// <returns>the text the Name parameter is shown by: its description, else its name.</returns>
        public string GetNamePropertyDescription()
        {
            var parameter = Find(NAME_PARAMETER);
            return string.IsNullOrEmpty(parameter?.Description) ? NAME_PARAMETER : parameter.Description;
        }

        /// <summary>
        /// Checks that every required parameter the user is shown has a value.
        /// </summary>
        /// <param name="propertyName">the text of the first parameter without a value, else null.</param>
        /// <param name="message">what is wrong with it, else null.</param>
        public bool IsValid(out string propertyName, out string message)
        {
            var missing = mParameters.FirstOrDefault(p => p.Required && p.Visible && string.IsNullOrWhiteSpace(p.Value));
            if (missing == null)
            {
                propertyName = null;
                message = null;
                return true;
            }

            propertyName = string.IsNullOrEmpty(missing.Description) ? missing.Name : missing.Description;
            message = "Field is empty";
            return false;
        }

        private TemplateParameter Find(string name)
        {
            return mParameters.FirstOrDefault(p => p.Name == name);
        }
    }
}
