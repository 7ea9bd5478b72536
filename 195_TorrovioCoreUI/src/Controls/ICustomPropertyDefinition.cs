using System.Windows;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// A property grid definition with its own visibility and a way to hold the grid's scrolling while an editor drops down.
    /// </summary>
    public interface ICustomPropertyDefinition
    {
        Visibility CustomVisibility { get; set; }

        void SuspendPropertyGridScrolling();

        void ResumePropertyGridScrolling();
    }

    /// <summary>
    /// A property grid told when its fields were reloaded or one was edited.
    /// </summary>
    public interface ITelerikPropertyGrid
    {
        void OnAfterReload();

        void NotifyPropertyEdited(Telerik.Windows.Controls.Data.PropertyGrid.PropertyGridField field);
    }
}
