namespace Torrovio.Core.UI.DragDrop
{
    /// <summary>
    /// A view model whose view items can be dragged (see <see cref="DragDropSourceManager"/>).
    /// </summary>
    public interface IDragDropSource
    {
        bool CanDragData();

        void GetData(out string format, out object data);
    }

    /// <summary>
    /// A drag source told when its data was moved to a target.
    /// </summary>
    public interface IDragDropSourceCallback
    {
        void OnDropData(string format, object data);
    }

    /// <summary>
    /// A view model that takes dropped data (see <see cref="DragDropTargetManager"/>).
    /// </summary>
    public interface IDragDropTarget
    {
        bool CanDropData(object dataContext, object data);

        void DropData(object dataContext, object data);
    }
}
