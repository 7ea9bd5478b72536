/*
 * Lists four scopes of running a test case automation, with setup and cleanup at a general level
 * and at test-case level.
 */
using System.Windows;

using RaltaRix.Design;
using RaltaRix.DynamicMembers;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

using Torrovio.Shared;
using Torrovio.Core.Shared;
using Torrovio.Core.UI;
using Torrovio.Studio.UI;

using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Design.Models;

using Torrovio.Testing.Models;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// Scope of running a test case automation
    /// </summary>
    public enum AutomationScope
	{
        /// <summary>
        /// With no explicit values, members take 0 through 3 in the order declared, so reordering
        /// them changes their numeric values.
        /// </summary>
        Setup,
        Cleanup,
        TestCaseSetup,
        TestCaseCleanup
	}
}
