/*
 * Holds one automation for the overview: its identity, a name whose setter raises change
 * notification for bindings, and the operations it starts from.
 */
using Torrovio.Core.Shared.ViewModels;
using RaltaRix.Design;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.ProjectOverview.Models
{
    [DebuggerDisplay("{Name}")]
    public class AutomationOverviewModel : BindableBase
    {
        private string mName;

        public ComponentIdentity AutomationId { get; set; }

        public string Name
        {
            get => this.mName;
            set
            {
                this.mName = value;
                this.RaisePropertyChanged(nameof (Name));
            }
        }

        /// <summary>
        /// Get-only and created with the object, so callers fill this list in place and never
        /// replace it.
        /// </summary>
        public List<OperationModel> StartingOperations { get; } = new List<OperationModel>();
    }
}
