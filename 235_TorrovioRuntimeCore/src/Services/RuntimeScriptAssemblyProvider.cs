/*
 * Lists the script assemblies in the runtime package and hands out their bytes. An entry counts
 * when it is an Assembly-type file with a .dll extension, ignoring case, whose immediate parent
 * directory name equals SCRIPTS_ASSEMBLY_NAME exactly. The relative path itself serves as the
 * assembly id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Scripting;
using Torrovio.Scripting.Services;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IScriptAssemblyProvider), ServiceType.Plugin, SupportedContainers.Runtime)]
    public class RuntimeScriptAssemblyProvider : IScriptAssemblyProvider
    {
        private readonly IRuntimePackage mRuntimePackage;
        private readonly IProjectContentService mProjectContentService;
        public RuntimeScriptAssemblyProvider(IRuntimePackage runtimePackage, IProjectContentService projectContentService)
        {
            mRuntimePackage = runtimePackage;
            mProjectContentService = projectContentService;
        }

        public List<string> GetAssemblyIds()
        {
            var assemblies = mRuntimePackage
                .GetManifest(true)
                .Files
                .Where(f => f.FileType == PackageFileType.Assembly && ".dll".Equals(Path.GetExtension(f.File), StringComparison.OrdinalIgnoreCase));

            // For "A\\B\\Game.dll" only "B" is compared, so the depth of nesting does not matter.
            var scriptAssemblies = assemblies
                .Where(f => ScriptingConsts.SCRIPTS_ASSEMBLY_NAME.Equals(Path.GetFileName(Path.GetDirectoryName(f.File))))
                .Select(f => f.File);

            return scriptAssemblies.ToList();
        }

        /// <summary>
        /// Takes an id returned by GetAssemblyIds. A path the content service cannot read returns
        /// null rather than throwing.
        /// </summary>
        public byte[] GetAssemblyData(string assemblyId)
        {
            if (string.IsNullOrEmpty(assemblyId))
                throw new ArgumentNullException(nameof(assemblyId));

            if (mProjectContentService.TryGetContent(assemblyId, out byte[] assemblyBytes))
                return assemblyBytes;
            
            return null;
        }
    }
}
