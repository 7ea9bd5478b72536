/*
 * Declares listing design component files by DesignComponentKind, optionally narrowed by a
 * DesignComponentSubKind.
 */
using System.Collections.Generic;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services;

public interface IWorkspaceHelperService
{
    IEnumerable<FileInformation> GetDesignComponentFiles(DesignComponentKind kind);
    IEnumerable<FileInformation> GetDesignComponentFiles(DesignComponentKind kind, DesignComponentSubKind subKind);
}
