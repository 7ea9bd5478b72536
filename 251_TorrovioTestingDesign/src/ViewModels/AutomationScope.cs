using System.Windows;

using RaltaRix.Design;
using RaltaRix.DynamicMembers;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

using Torrovio.Shared;
using Torrovio.Core.Shared;
using Torrovio.Core.UI;
using Torrovio.Studio.UI;
using Torrovio.Studio.UI.Modal;

using Torrovio.Design;
using Torrovio.Design.Commands;
using Torrovio.Design.Data;
using Torrovio.Design.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Modals.Database;
using Torrovio.Design.Infrastructure.Application;

using Torrovio.Testing.Models;
using Torrovio.Testing.Design.Modals;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Design.Commands;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Design.Modals.DatabaseRecord;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.ViewModels
{
    /// <summary>
    /// Scope of running a test case automation
    /// </summary>
    public enum AutomationScope
	{
        Setup,
        Cleanup,
        TestCaseSetup,
        TestCaseCleanup
	}
}
