/*
 * Declares two verb sources for a component: its normal DesignerVerbs and a separate set for the
 * debug editor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Torrovio.Design.Services;

public interface IDesignerVerbLoader
{
    IEnumerable<DesignerVerb> GetVerbs(IComponent component);
    IEnumerable<DesignerVerb> GetDebugEditorVerbs(IComponent component);
}
