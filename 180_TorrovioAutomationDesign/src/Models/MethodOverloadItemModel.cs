/*
 * Bindable entry for one method overload, holding its signature text, the reflected MethodBase and
 * a selection flag.
 */
using System.Diagnostics;
using System.Reflection;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Automation.Design.Models
{
    /// <summary>
    /// The debugger shows only the Selected value for each item.
    /// </summary>
    [DebuggerDisplay("{Selected}")]
    public class MethodOverloadItemModel : ModelBindableBase
    {
        private bool mSelected;

        public String SignatureText { get; set; }

        public bool Selected
        {
            get { return mSelected; }
            set { mSelected = value; RaisePropertyChanged(nameof(Selected)); }
        }

        public MethodBase MethodBase { get; set; }
    }
}
