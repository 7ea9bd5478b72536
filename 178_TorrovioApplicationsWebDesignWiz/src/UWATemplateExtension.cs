/*
 * Computes template property values from the "path" replacement. It unescapes the path, sets its
 * folder type, and passes it to a static resolver that may rewrite the path and supply a working
 * directory. The results are escaped again and returned in a new dictionary. A missing path, or a
 * failed resolution after it is logged, yields null. The resolver call sits behind a virtual
 * method so a subclass can replace it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.Design;
using Torrovio.Applications.Shared.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Web.Design.Wizard
{
    public class UWATemplateExtension : ITemplatePropertiesExtension
    {
        private readonly ITemplatePropertiesPathEscapingService mTemplatePropertiesPathEscapingService;
        private readonly ILogger mLogger;

        public UWATemplateExtension(IDIProvider diProvider)
        {
            mLogger = diProvider.GetInstance<ILogger>();
            mTemplatePropertiesPathEscapingService = diProvider.GetInstance<ITemplatePropertiesPathEscapingService>();
        }

        public IDictionary<string, string> GetValues(string designerType, IReadOnlyDictionary<string, string> replacements)
        {
            string path;
            // Without a "path" entry the result is null, not an empty dictionary.
            if (!replacements.TryGetValue("path", out path))
            {
                return null;
            }

            string unescapedPath = mTemplatePropertiesPathEscapingService.Unescape(path);
            Dictionary<string, string> updatedPropertyValues = new Dictionary<string, string>();

            var expandablePath = new ExpandableFilePath(unescapedPath);
            // The folder type is taken from the unescaped FilePath before resolution, so the
            // resolver receives it already set.
            expandablePath.Folder = ExpandableFilePath.GetFolderType(expandablePath.FilePath);
            string workingDirectory = null;
            string error = null;
            if (!ResolveUWAPathProperties(ref expandablePath, ref workingDirectory, ref error))
            {
                mLogger.LogError<UWATemplateExtension>("Template", "Failed to resolve path properties for " + designerType + " designer type.  Error: " + error);
                return null;
            }

            string escapedExpandablePath = mTemplatePropertiesPathEscapingService.Escape(expandablePath.ToString());
            // The path is reported only when the escaped result differs from the original input,
            // so an unchanged path adds no "path" key.
            if (escapedExpandablePath != path)
            {
                updatedPropertyValues.Add("path", escapedExpandablePath);
            }

            // On success the working directory is always added, even when the path is unchanged.
            updatedPropertyValues.Add("working_directory", mTemplatePropertiesPathEscapingService.Escape(workingDirectory));
            return updatedPropertyValues;
        }

        [ExcludeFromCodeCoverage]
        protected virtual bool ResolveUWAPathProperties(ref ExpandableFilePath expandablePath,
            ref string workingDirectory, ref string error)
        {
            return UniversalWebAdapterDesigner.ResolveUWAPathProperties(ref expandablePath, ref workingDirectory, ref error);
        }
    }
}
