/*
 * Finds test automations in a runtime package by reading its manifest and loading each design
 * component through the runtime's component dictionary. GetTestIds collects every automator
 * flagged as a unit test. GetStartupId returns the first automator whose file name matches a given
 * name, under either the legacy or the modern rule. Component loading is routed through the
 * runtime's message loop, and the loaded component is handed back through a captured local that is
 * inspected afterwards.
 */
using global::RaltaRix;
using global::RaltaRix.Automation;
using global::RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Determines the legacy tests from a package.
    /// </summary>
    [Service(typeof(ILegacyTestResolver), ServiceType.Transient, SupportedContainers.Runtime | SupportedContainers.Designer | SupportedContainers.Studio)]
    public class LegacyTestResolver : ILegacyTestResolver
    {
        /// <inheritdoc/>
        public IEnumerable<ComponentIdentity> GetTestIds(IRuntime runtime, IRuntimePackage runtimePackage)
        {
            if (runtime == null)
            {
                throw new ArgumentNullException(nameof(runtime));
            }

            if (runtimePackage == null)
            {
                throw new ArgumentNullException(nameof(runtimePackage));
            }

            var manifest = runtimePackage.GetManifest(true);

            List<global::RaltaRix.Design.ComponentIdentity> ids = new List<ComponentIdentity>();
            var componentDictionary = runtime.GetInstance<IComponentDictionaryService>();

            // Review all the files in the package that are automation files.
            var automationFiles = manifest.Files.Where(f => f.FileType == PackageFileType.DesignComponent);
            // Each design-component file is loaded by its manifest id. Components that are not
            // automators, or are not marked as unit tests, are skipped. Ids come back in manifest
            // order, and the list is empty if nothing matches.
            foreach (var fileManifest in automationFiles)
            {
                IDesignComponent designComp = null;
                runtime.MessageLoop.Invoke(() =>
                {
                    // Load the automation.
                    designComp = componentDictionary.GetDesignComponent(new global::RaltaRix.Design.ComponentIdentity(fileManifest.Id), true);
                });

                if (designComp is IAutomator automator && automator.IsUnitTest)
                {
                    ids.Add(automator.UniqueId);
                }
            }

            return ids;
        }

        /// <inheritdoc/>
        public ComponentIdentity GetStartupId(IRuntime runtime, IRuntimePackage runtimePackage, string startupAutomationName, bool isLegacy)
        {
            if (runtime == null)
            {
                throw new ArgumentNullException(nameof(runtime));
            }

            if (runtimePackage == null)
            {
                throw new ArgumentNullException(nameof(runtimePackage));
            }

            if (string.IsNullOrEmpty(startupAutomationName))
            {
                throw new ArgumentNullException(nameof(startupAutomationName));
            }

            var manifest = runtimePackage.GetManifest(true);
            // File names are compared without their extension and case-insensitively, so 'Startup'
            // matches a file named 'STARTUP' with any extension. Only design-component files are
            // considered.
            var startupFiles = manifest.Files.Where(f => Path.GetFileNameWithoutExtension(f.File).Equals(startupAutomationName, StringComparison.OrdinalIgnoreCase) && f.FileType == PackageFileType.DesignComponent);
            foreach (var fileManifest in startupFiles)
            {
                IDesignComponent designComp = null;
                runtime.MessageLoop.Invoke(() =>
                {
                    // Load the automation.
                    var componentDictionary = runtime.GetInstance<IComponentDictionaryService>();
                    designComp = componentDictionary.GetDesignComponent(new global::RaltaRix.Design.ComponentIdentity(fileManifest.Id), true);
                });

                if (designComp is IAutomator automator)
                {
                    // The modern rule returns the first matching automator whatever its entry
                    // point looks like.
                    if (!isLegacy)
                    {
                        // Modern automations do not need to be checked, just return
                        return automator.UniqueId;
                    }
                    else
                    {
                        // The legacy rule accepts only an entry point that exists and takes no
                        // parameters. A matching file that fails this check is passed over and the
                        // search moves on to the next match.
                        var methodInfo = automator.GetEntryPointMethodInfo();
                        if (methodInfo != null && methodInfo.GetParameters().Length == 0)
                        {
                            return automator.UniqueId;
                        }
                    }
                }
            }

            // Null when no file matches or none passes the check. Callers test the result with
            // ComponentIdentity.IsNullOrEmpty.
            return null;
        }
    }
}
