/*
 * Lists the explorer's category kinds. The numeric values set the order in which categories sort,
 * and Factories opts out of auto-expansion through its attribute.
 */
using System.ComponentModel;

namespace Torrovio.ObjectExplorer.Models;

public enum CategoryType
{
    #region Dependent Categories

    Automations = 1,

    Applications = 2,

    Forms = 3,

    #endregion

    #region Design Component Categories

    Controls = 4,

    [ObjectExplorerCategory(AutoExpandable = false)]
    Factories = 5,

    Globals = 6,

    [Description("Asset globals")]
    AssetGlobals = 7,

    Locals = 8

    #endregion
}
