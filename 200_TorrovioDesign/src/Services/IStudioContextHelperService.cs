/*
 * Extends IContextHelperService with listing contexts as FileInformation and listing the design
 * component ids within a context.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services;

public interface IStudioContextHelperService : IContextHelperService
{
    IEnumerable<FileInformation> GetContexts();

    IEnumerable<ComponentIdentity> GetDesignComponentIds(string contextId);
}
