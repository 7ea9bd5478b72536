/*
 * Table header cell control that keeps all TableCell behaviour and only restricts the element it
 * binds to to table cell targets.
 */
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design; 
using System.ComponentModel.Design.Serialization; 
using System.Security.Permissions;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlTableCellElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", typeof(IDesigner))] 
    [DesignerCategory("Code")] 
    [System.Drawing.ToolboxBitmap(typeof(TableCell), "TableCell.bmp")] 
    [ToolboxItem(false)] 
    public class TableHeadCell : TableCell
    {
        /// <summary>
        /// Target type used when the control is bound to an element.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IHtmlTableCellElementTarget);
        }
    }
}
