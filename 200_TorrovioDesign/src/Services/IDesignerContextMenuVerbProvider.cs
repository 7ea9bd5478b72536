/*
 * Declares a provider of context menu DesignerVerbs. It is initialized with a read-only flag and
 * asked for verbs per designer host, with a flag for root component selection.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Torrovio.Design.Services;

public interface IDesignerContextMenuVerbProvider
{
    void Initialize(bool readOnly);
    IEnumerable<DesignerVerb> GetVerbs(IDesignerHost designerHost, bool rootComponentSelection);
}
