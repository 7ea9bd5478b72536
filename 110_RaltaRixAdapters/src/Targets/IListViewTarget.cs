/*
 * List view target that exposes its columns, items and selection as arrays, the Windows Forms View
 * mode, and text lists of its items. Item clicks and selection raise ListViewTargetEventHandler
 * events, while activation and updates use plain EventHandler.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("List View")]
    public interface IListViewTarget : IControlTarget
    {
        IListViewTargetColumn[] Columns { get; }
        IListViewTargetItem[] Items { get; }
        bool MultiSelect { get; }
        IListViewTargetItem[] SelectedItems { get; }
        View View { get; set; }                
        
        bool ActivateSelectedItems();
        ICollection GetFullTextList();
        ICollection GetTextList();
        event ListViewTargetEventHandler ItemClicked;
        event ListViewTargetEventHandler ItemDoubleClicked;
        event EventHandler ItemsActivated;
        event ListViewTargetEventHandler ItemSelected;
        event EventHandler Updated;
    }
}
