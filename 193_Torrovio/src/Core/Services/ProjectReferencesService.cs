/*
 * Produces the list of assembly references that a project compiles against. A fixed list of
 * implicit framework and product assembly names is filtered so that product assemblies are kept
 * only when their DLL exists in the application folder. Product assemblies are names starting with
 * RaltaRix. or Torrovio., or exactly RaltaRix, while all other names are always kept.
 * GetReferences then appends the extra references stored in the project settings, applying the
 * same existence filter and skipping names already present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.Shared;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of <see cref="IProjectReferencesService"/>.
    /// </summary>
    [Service(typeof(IProjectReferencesService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Runtime | SupportedContainers.Designer)]
    public class ProjectReferencesService : IProjectReferencesService
    {
        #region Fields
        /// <summary>
        /// Implicit assembly references.
        /// </summary>
        private static readonly List<string> mImplicitAssemblyReferences = new()
        {
            // Studio project References:
            "mscorlib",
            "System",
            "System.ComponentModel",
            "System.ComponentModel.Annotations",
            "System.ComponentModel.DataAnnotations",
            "System.ComponentModel.Primitives",
            "System.ComponentModel.TypeConverter",
            "System.Core",
            "System.Data",
            "System.Data.Common",
            "System.Design",
            "System.Drawing",
            "System.Drawing.Common",
            "System.Drawing.Primitives",
            "System.Linq",
            "System.Linq.Expressions",
            "System.Private.CoreLib",
            "System.Private.Uri",
            "System.Runtime",
            "System.Runtime.Serialization",
            "System.Runtime.Serialization.Primitives",
            "System.Windows.Forms",
            "System.Windows.Forms.Primitives",
            "System.Xml",
            "Microsoft.CSharp",
            "Microsoft.Win32.Registry",
            "Newtonsoft.Json",
            // Runtime project References:
            "RaltaRix",
            "RaltaRix.Adapters",
            "RaltaRix.Adapters.Virtual",
            "RaltaRix.Adapters.Windows",
            "RaltaRix.Adapters.Web.WebBase",
            "RaltaRix.ExpressTranslators",
            "Torrovio.Remoting",
            "Torrovio.Core"
        };

        private readonly IProjectSettingsService mProjectSettingsService;
        private readonly IFileService mFileService;
        private readonly IConfigurationLocationService mConfigurationLocationService;

        /// <summary>
        /// RaltaRix on its own is matched exactly and case-sensitively, while the prefix form with
        /// its trailing dot is matched ignoring case, so RaltaRix.Adapters qualifies but
        /// RaltaRixTools does not.
        /// </summary>
        private const string RALTARIX_ASSEMBLY = "RaltaRix";
        private const string RALTARIX_ASSEMBLY_PREFIX = $"{RALTARIX_ASSEMBLY}.";
        private const string TORROVIO_ASSEMBLY_PREFIX = "Torrovio.";

        #endregion

        #region Ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectReferencesService"/> class.
        /// </summary>
        /// <param name="projectSettingsService"><see cref="IProjectSettingsService"/>.</param>
        /// <param name="fileService"><see cref="IFileService"/>.</param>
        /// <param name="configurationLocationService"><see cref="IConfigurationLocationService"/>.</param>
        public ProjectReferencesService(IProjectSettingsService projectSettingsService, IFileService fileService, IConfigurationLocationService configurationLocationService)
        {
            mProjectSettingsService = projectSettingsService;
            mFileService = fileService;
            mConfigurationLocationService = configurationLocationService;
        }
        #endregion

        #region IProjectReferencesService
        /// <inheritdoc/>
        public IEnumerable<ReferenceInformation> GetReferences()
        {  
            // ToList makes a mutable copy so that the extra references can be appended to it.
            var references = GetDefaultReferences().ToList();
            // Extra references come from the project setting as a string array; a missing setting
            // yields null and only the defaults are returned.
            var additionalReferences = mProjectSettingsService.GetSettingValue<string[]>(ProjectSettingsConsts.ASSEMBLY_REFERENCES);
            if(additionalReferences is not null)
            {
                foreach(var reference in additionalReferences)
                {
                    // A reference is appended only if it passes the existence filter and differs,
                    // ignoring case, from every name already listed, so a name repeated in the
                    // setting is added once.
                    if(TorrovioAssemblyExists(reference) && !references.Any(r =>r.Name.Equals(reference,StringComparison.OrdinalIgnoreCase)))
                    {
                        // The false flag sets these project-specific entries apart from the
                        // defaults, which are created with true.
                        references.Add(new ReferenceInformation(reference, false));
                    }
                }
            }
            return references;
        }

        /// <inheritdoc/>
        public IEnumerable<ReferenceInformation> GetDefaultReferences()
        {
            /** 
             *Studio: Implicit references for all Studio projects.
             * If the assembly exists in the Torrovio install folder then add it to the list.
             * So no references are unnecesasrily added.
             * This gurantees that that the developer will always have
             * the current version of the assemblies they require.
             **/
            var references = mImplicitAssemblyReferences.Select(r =>
            {
                // Names that fail the filter become null placeholders here and are removed below,
                // so product DLLs that are not installed are never referenced.
                if(!TorrovioAssemblyExists(r))
                {
                    return null;
                }

                return new ReferenceInformation(r, true);
            }).ToList();

            // Drops the placeholders; the remaining names keep the order of the implicit list.
            references.RemoveAll(r => r == null);

            return references;
        }

        #endregion

        #region helpers
        /// <summary>
        /// Returns true for any name outside the product prefixes without touching the disk; for
        /// product names it checks for the simple name plus .dll in the application location.
        /// </summary>
        private bool TorrovioAssemblyExists(string reference)
        {
            if(reference.StartsWith(RALTARIX_ASSEMBLY_PREFIX,StringComparison.OrdinalIgnoreCase) 
                || reference.StartsWith(TORROVIO_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase) 
                || reference.Equals(RALTARIX_ASSEMBLY))
            {
                // AssemblyName parses a display name, so 'Torrovio.Core, Culture=neutral' yields
                // the simple name Torrovio.Core and the file checked is Torrovio.Core.dll.
                var name = new System.Reflection.AssemblyName(reference);

                //for simplicty purpose, just load assmely from main folder.
                var torrovioAssemblyPath = Path.Combine(mConfigurationLocationService.GetApplicationLocation(),name.Name+".dll");
                if(!mFileService.FileExists(torrovioAssemblyPath))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
