/*
 * Defines the grid column type whose cell template is a MessageCell, so the cells of this column
 * are message cells.
 */
#region Using Directives

using System;
using System.Windows.Forms;

#endregion

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    internal class MessageColumn : DataGridViewColumn
    {
        public MessageColumn()
            : base(new MessageCell())
        {

        }

        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // Null passes; otherwise the template's type must be MessageCell or a type that
                // MessageCell derives from.
                if (value != null &&
                    !value.GetType().IsAssignableFrom(typeof(MessageCell)))
                {
                    throw new InvalidCastException("Must be a MessageCell");
                }
                base.CellTemplate = value;
            }
        }

    }
}
