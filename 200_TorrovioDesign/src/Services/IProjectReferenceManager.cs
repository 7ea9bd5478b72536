/*
 * Declares listing the current and default reference names, and adding or removing a reference by
 * name.
 */
using System.Collections.Generic;

namespace Torrovio.Design.Services;

public interface IProjectReferenceManager
{
    IEnumerable<string> GetReferenceNames();
    IEnumerable<string> GetDefaultReferenceNames();
    void AddReference(string referenceName);
    void RemoveReference(string referenceName);
}
