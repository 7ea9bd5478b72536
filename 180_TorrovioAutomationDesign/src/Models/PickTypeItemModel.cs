/*
 * Leaf node of the type-picker tree that carries the picked Type.
 */
namespace Torrovio.Automation.Design.Models
{
    public class PickTypeItemModel : PickTypeBaseItemModel
    {
        #region properties

        public Type Type { get; set; }

        #endregion
    }
}
