/*
 * Answers which workspace files are Citrix contexts and which design components belong to them.
 * Membership is decided by the file system: a design component belongs to a context when its file
 * lies under the directory holding the context file. All lookups go through the workspace index on
 * each call, and nothing is cached. One instance is registered under both context-helper
 * interfaces.
 */
using RaltaRix.Design;
using Torrovio.Citrix;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Citrix.Design.Services
{
    [Service(typeof(IStudioContextHelperService), ServiceType.Singleton, SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    [Service(typeof(IContextHelperService), ServiceType.Singleton, SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class ContextHelperService : IStudioContextHelperService, IContextHelperService
    {
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IFileService mFileService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IFileSupportService mFileSupportService;

        public ContextHelperService(
            IWorkspaceIndexService workspaceIndexService,
            IDirectoryService directoryService,
            IFileService fileService,
            IComponentInfoService componentInfoService, 
            IFileSupportService fileSupportService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mDirectoryService = directoryService;
            mFileService = fileService;
            mComponentInfoService = componentInfoService;
            mFileSupportService = fileSupportService;
        }

        public IEnumerable<Torrovio.Core.Shared.FileInformation> GetContexts()
        {
            // A context is any indexed file whose path the file support service classifies as a
            // CitrixContext file, regardless of its designer type.
            return mWorkspaceIndexService.GetAllFiles().Where(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.CitrixContext);
        }

        public IEnumerable<string> GetContextIds()
        {
            return GetContexts().Select(f => f.Id);
        }

        public IEnumerable<ComponentIdentity> GetDesignComponentIds(string contextId)
        {
            List<ComponentIdentity> designComponents = new List<ComponentIdentity>();

            // A null or empty id asks for the components outside every context. Each
            // DesignComponentXml file is checked against every context directory, stopping at the
            // first match.
            if (string.IsNullOrEmpty(contextId))
            {
                foreach (Torrovio.Core.Shared.FileInformation file in mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == Torrovio.Core.Shared.DesignerType.DesignComponentXml))
                {

                    bool isUnderContext = false;
                    foreach (Torrovio.Core.Shared.FileInformation context in GetContexts())
                    {
                        string contextDirectory = mFileService.GetDirectoryName(context.Path);

                        if (mDirectoryService.IsFileUnderDirectory(file.Path, contextDirectory))
                        {
                            isUnderContext = true;
                            break;
                        }
                    }

                    // If file is not under any context or is a citrix adapter, we add it to the list
                    ComponentIdentity designComponentId = new ComponentIdentity(file.Id);
                    // Scoped components are dropped, but a CitrixAdapter-kind component is kept
                    // even when it sits under a context directory.
                    if (!isUnderContext || mComponentInfoService.IsDesignComponentKind(designComponentId, DesignComponentKind.CitrixAdapterDesignComponent))
                    {
                        designComponents.Add(designComponentId);
                    }


                };
            }
            else
            {
                // With an explicit id, every DesignComponentXml file under that context file's
                // directory is returned. An unknown id throws ApplicationException.
                var contextFile = mWorkspaceIndexService.GetFileById(contextId);
                if (contextFile == null) throw new ApplicationException($"Could not find file for context Id: {contextId}");

                foreach (Torrovio.Core.Shared.FileInformation file in mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == Torrovio.Core.Shared.DesignerType.DesignComponentXml))
                {
                    string contextDirectory = mFileService.GetDirectoryName(contextFile.Path);

                    if (mDirectoryService.IsFileUnderDirectory(file.Path, contextDirectory))
                    {
                        designComponents.Add(new ComponentIdentity(file.Id));
                    }
                }
            }

            return designComponents;
        }

        public string GetContextId(string designCompId)
        {
            if (string.IsNullOrEmpty(designCompId)) throw new ArgumentNullException(nameof(designCompId));

            IEnumerable<Torrovio.Core.Shared.FileInformation> contexts = GetContexts();

            // With no contexts at all, null is returned before the file is looked up, so an
            // unknown component id throws only when at least one context exists.
            if (!contexts.Any()) return null;

            var file = mWorkspaceIndexService.GetFileById(designCompId);
            if (file == null) throw new ApplicationException($"Unable to get file for design component with Id: {designCompId}");

            // The first context, in index order, whose directory contains the component file wins.
            // For example, a component under both an outer and a nested context directory gets
            // whichever comes first.
            foreach (Torrovio.Core.Shared.FileInformation context in contexts)
            {
                string workspaceDirectory = mFileService.GetDirectoryName(context.Path);

                if (mDirectoryService.IsFileUnderDirectory(file.Path, workspaceDirectory))
                {
                    return context.Id;
                }
            }

            return null;
        }

        public bool IsContext(string designCompId)
        {
            // Compares against context file ids, so the argument must be a context's own id, not a
            // component's.
            return GetContextIds().Contains(designCompId);
        }

        public bool IsContextInstance()
        {
            // This implementation never reports a context instance.
            return false;
        }
    }
}
