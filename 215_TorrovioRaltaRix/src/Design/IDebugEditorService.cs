/*
 * Looks up the debug editors available for a given type.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Design;

public interface IDebugEditorService
{
    IEnumerable<IDebugEditor> GetEditors(Type type);

}
