/*
 * Decides which assemblies count as public, meaning they sit directly in the folder that
 * IKnownFolderService names, and gathers the file paths of the public assemblies a design
 * component file depends on. GetPublicReferences reads the file's assembly references through
 * IComponentInfoReader and resolves each one through the type resolution service. For each public
 * one it adds the location, then walks that assembly's whole reference tree through
 * IAssemblyHelperService and keeps the public ones. Resolution failures are logged at debug level
 * and skipped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.AssemblyServices
{
    [Service(typeof(IPublicAssemblyHelperService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio | SupportedContainers.Designer)]
    public class PublicAssemblyHelperService : IPublicAssemblyHelperService
    {
        private readonly IComponentInfoReader mComponentInfoReader;
        private readonly IKnownFolderService mKnownFolderService;
        private readonly IAssemblyHelperService mAssemblyHelperService;
        private readonly IExtendedTypeResolutionService mTypeResolutionService;
        private readonly ILogger mLogger;
        private readonly IFileService mFileService;

        public PublicAssemblyHelperService(IComponentInfoReader componentInfoReader, IKnownFolderService knownFolderService,
                                           IAssemblyHelperService assemblyHelperService, IExtendedTypeResolutionService typeResolutionService, ILogger logger, 
                                           IFileService fileService)
        {
            mComponentInfoReader = componentInfoReader;
            mKnownFolderService = knownFolderService;
            mAssemblyHelperService = assemblyHelperService;
            mTypeResolutionService = typeResolutionService;
            mLogger = logger;
            mFileService = fileService;
        }

        public IEnumerable<string> GetPublicReferences(string designCompFile)
        {
            if (string.IsNullOrWhiteSpace(designCompFile))
            {
                throw new ArgumentNullException(nameof(designCompFile));
            }
            var referenceAssemblyFiles = new List<string>();
            var references = mComponentInfoReader.GetAssemblyReferences(designCompFile);
            foreach (var refAssemblyName in references)
            {
                var refAssembly = mTypeResolutionService.GetAssemblyWrapper(refAssemblyName);
                if (refAssembly == null)
                {
                    mLogger.LogDebug<PublicAssemblyHelperService>(RuntimeLoggerConsts.RUNTIME, $"Unable to resolve assembly {refAssemblyName.FullName} while processing public assemblies references.  File: '{designCompFile}'");
                    continue;
                }
                // A top-level reference that is not public is skipped with its whole tree, so
                // public assemblies reachable only through it are not collected.
                if (!IsPublicAssembly(refAssembly))
                {
                    continue;
                }
                referenceAssemblyFiles.Add(refAssembly.Location);
                // The recursive walk also passes through non-public assemblies; only the test
                // below decides what is added.
                var recursiveReferences = mAssemblyHelperService.GetReferences(refAssembly, true);
                foreach (var refRefAssemblyName in recursiveReferences)
                {
                    var refRefAssembly = mTypeResolutionService.GetAssemblyWrapper(refRefAssemblyName);
                    if (refRefAssembly == null)
                    {
                        mLogger.LogDebug<PublicAssemblyHelperService>(RuntimeLoggerConsts.RUNTIME, $"Unable to resolve assembly {refRefAssemblyName.FullName} while processing public assemblies references.  File: '{designCompFile}'");
                        continue;
                    }
                    if (IsPublicAssembly(refRefAssembly))
                    {
                        referenceAssemblyFiles.Add(refRefAssembly.Location);
                    }
                }
            }
            // No step removes repeats, so a public assembly reachable from two top-level
            // references appears once for each of them.
            return referenceAssemblyFiles;
        }

        public bool IsPublicAssembly(IAssembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            // With the folder C:\Pub, an assembly at C:\Pub\A.dll yields C:\Pub\A.dll and matches.
            // One at C:\Pub\sub\A.dll also yields C:\Pub\A.dll, which differs from its location,
            // so it does not match. Only the paths are compared; the disk is never read.
            var assemblyFileName = Path.GetFileName(assembly.Location);
            var publicAssemblyPath = Path.Combine(mKnownFolderService.PublicAssembliesFolder, assemblyFileName);
            return publicAssemblyPath.Equals(assembly.Location, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsPublicAssembly(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            // Unlike the overload above, this one checks the disk: the name Foo becomes
            // <folder>\Foo.dll and the result is whether that file exists. A name given as Foo.dll
            // becomes Foo.dll.dll and returns false.
            var assemblyFileName = name + ".dll";
            var assemblyFile = Path.Combine(mKnownFolderService.PublicAssembliesFolder, assemblyFileName);
            return mFileService.FileExists(assemblyFile);
        }
    }
}
