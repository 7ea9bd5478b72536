/*
 * Lists workspace files that are C# code and whose component identity, built from the file id,
 * matches a requested design component kind, optionally narrowed to a sub-kind. Both overloads
 * return lazy Where sequences over the workspace index's files.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using Torrovio.Core.Shared;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

[Service(typeof(IWorkspaceHelperService), ServiceType.Transient)]
public class WorkspaceHelperService : IWorkspaceHelperService
{
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IComponentInfoService mComponentInfoService;

    public WorkspaceHelperService(IWorkspaceIndexService workspaceIndexService, IComponentInfoService componentInfoService)
    {
        mWorkspaceIndexService = workspaceIndexService;
        mComponentInfoService = componentInfoService;
    }

    public IEnumerable<FileInformation> GetDesignComponentFiles(DesignComponentKind kind)
    {
        // Because the query is deferred, the index is read and each kind check runs only when the
        // result is enumerated, and again on every enumeration. Through && the component lookup is
        // skipped for files that are not C# code.
        return mWorkspaceIndexService.GetAllFiles()
            .Where(f => f.Type == DesignerType.CSharpCode && mComponentInfoService.IsDesignComponentKind(new global::RaltaRix.Design.ComponentIdentity(f.Id), kind));
    }

    public IEnumerable<FileInformation> GetDesignComponentFiles(DesignComponentKind kind, DesignComponentSubKind subKind)
    {
        // Applies the same filter as the first overload, except that the kind check also takes the
        // sub-kind.
        return mWorkspaceIndexService.GetAllFiles()
            .Where(f => f.Type == DesignerType.CSharpCode && mComponentInfoService.IsDesignComponentKind(new global::RaltaRix.Design.ComponentIdentity(f.Id), kind, subKind));
    }
}
