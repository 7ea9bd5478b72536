/*
 * Four levels of drag and drop support, with None as the default zero value.
 */
namespace Torrovio.Core
{
    public enum DragDropSupport
    {
        None,
        Drag,
        Drop,
        DragAndDrop
    }
}
