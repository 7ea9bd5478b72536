/*
 * Makes the Excel connector's properties expandable in a property grid and lists FileName and
 * SheetName first. The base converter supplies the property set and GetProperties only reorders
 * it.
 */
namespace RaltaRix.Office.Excel
{
    using System;
    using System.ComponentModel;

    public class ExcelConnectorConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Always true, so a property grid asks GetProperties for the nested properties and the
        /// object can be expanded.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection collection = base.GetProperties(context, value, attributes);
            // Sort puts the named properties first in this order and the rest alphabetically after
            // them; a name with no matching property is skipped.
            collection = collection.Sort(new string[] { "FileName", "SheetName" });
            return collection;
        }
    }
}
