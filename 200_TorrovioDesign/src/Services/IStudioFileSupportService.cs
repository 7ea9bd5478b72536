/*
 * Declares getting a design component's KnownFileType and listing all files of one or several file
 * types.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core;

namespace Torrovio.Design.Services;

public interface IStudioFileSupportService
{
    KnownFileType GetFileType(IDesignComponent designComponent);
    IEnumerable<string> GetAllFiles(KnownFileType fileType);
    IEnumerable<string> GetAllFiles(IEnumerable<KnownFileType> fileTypes);
}
