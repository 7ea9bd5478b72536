/*
 * Routes file collection to one of two directory collectors. One is taken from the original
 * service provider at construction; the other is a project collector resolved from the DI provider
 * when Initialize runs. Until Initialize is called, or if it resolves to null, GetFiles falls back
 * to the original collector.
 */
using System.Collections.Generic;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using Torrovio.Shared;

namespace Torrovio.Studio.Workspace;

public class WorkspaceDirectoryFileCollector : IWorkspaceDirectoryFileCollector, IDirectoryFileCollector
{
    private readonly IDIProvider mDIProvider;
    private readonly IDirectoryFileCollector mDirectoryFileCollector;
    /// <summary>
    /// Stays null until Initialize runs; while null, GetService picks the original collector.
    /// </summary>
    private IDirectoryFileCollector? mProjectDirectoryFileCollector;

    public WorkspaceDirectoryFileCollector(IOriginalServiceProvider originalServiceProvider, IDIProvider diProvider)
    {
        mDIProvider = diProvider;
        mDirectoryFileCollector = originalServiceProvider.GetInstance<IDirectoryFileCollector>();
    }

    #region IWorkspaceDirectoryFileCollector Members

    public void Initialize()
    {
        mProjectDirectoryFileCollector = mDIProvider.GetInstance<IProjectDirectoryFileCollector>();
    }

    #endregion

    #region IDirectoryFileCollector Members

    public IEnumerable<string> GetFiles(string path, IEnumerable<string>? excludePatterns, IEnumerable<string>? includePatterns)
    {
        return GetService().GetFiles(path, excludePatterns, includePatterns);
    }

    private IDirectoryFileCollector GetService()
    {
        return mProjectDirectoryFileCollector ?? mDirectoryFileCollector;
    }

    #endregion
}
