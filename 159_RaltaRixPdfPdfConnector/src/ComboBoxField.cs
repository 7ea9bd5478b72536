/*
 * Exposes a PDF combo box form field through SelectedIndex, SelectedItem and Items, reading and
 * writing through the Syncfusion loaded-form field that the Connector provides. Every access wraps
 * its work between Connector.SyncFusionStart and a closing call. Read paths close with
 * SyncFusionReset, including before each throw or early return. The SelectedIndex setter closes
 * with SyncFusionEnd once the value is changed, then calls AssureNeedAppearances,
 * RemoveComboBoxAppearance and MarkDirty. A missing Connector raises
 * DocumentTypeValueNotCreatedException, and a field that cannot be found raises
 * ApplicationException naming FieldName.
 */
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Collections.Generic;
using Syncfusion.Pdf.Parsing;

namespace RaltaRix.Pdf.PdfConnector
{
    [ToolboxBitmap(typeof(ComboBox))]
    [DesignerCategory("Code")]
    [DefaultConnectableMember("SelectedItem", System.Reflection.MemberTypes.Property)]
    [ToolboxItem(false)]
    public class ComboBoxField : FormField
    {
        public ComboBoxField()
        {

        }

        public ComboBoxField(string fieldName, int pageNumber, float left, float right, float top, float bottom)
            : base(fieldName, pageNumber, left, right, top, bottom)
        {
        }

        public ComboBoxField(ComboBoxField field)
            : base(field)
        {

        }

        /// <summary>
        /// Select index in the combo box.
        /// </summary>
        [Description("Select index in the combo box.")]
        [Browsable(false)]
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Family)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedIndex
        {
            get
            {
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                // Opened before the lookup; every exit of this getter, including the not-found
                // throw, closes it with SyncFusionReset.
                Connector.SyncFusionStart();

                PdfLoadedComboBoxField fld = Connector.GetLoadedComboBoxField(this, true);
                // A null result becomes an ApplicationException naming FieldName, and the session
                // is reset first so it is not left open.
                if (fld == null)
                {
                    Connector.SyncFusionReset();
                    throw new ApplicationException("Unable to find combo box field with name '" + this.FieldName + "' in PDF form");
                }

                // The value is copied into ret before the reset, so SyncFusionReset is the last
                // call before returning.
                int ret = fld.SelectedIndex;

                Connector.SyncFusionReset();

                return ret;
            }
            set
            {
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                // The permission check runs before the session is started, so a rejected write
                // leaves no session to close.
                Connector.ValidateCanModify(this);

                Connector.SyncFusionStart();

                PdfLoadedComboBoxField fld = Connector.GetLoadedComboBoxField(this, true);
                if (fld == null)
                {
                    Connector.SyncFusionReset();
                    throw new ApplicationException("Unable to find combo box field with name '" + this.FieldName + "' in PDF form");
                }

                fld.SelectedIndex = value;

                // This is the only path here that closes with SyncFusionEnd instead of
                // SyncFusionReset, and it is the only one that changes the field.
                Connector.SyncFusionEnd();

                //update need apeareances flag in PDF
                Connector.AssureNeedAppearances();

                //remove appearance stream field in PDF
                Connector.RemoveComboBoxAppearance(this);

                // Runs after the need-appearances flag is set and the combo box appearance is
                // removed, so the document is marked changed only once the other updates have run.
                Connector.MarkDirty();
            }
        }

        /// <summary>
        /// Selected item of the combo box.
        /// </summary>
        [Description("Selected item of the combo box.")]
        [Browsable(false)]
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Family)]
        public string SelectedItem
        {
            get
            {
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                Connector.SyncFusionStart();

                PdfLoadedComboBoxField fld = Connector.GetLoadedComboBoxField(this, true);
                if (fld == null)
                {
                    Connector.SyncFusionReset();
                    throw new ApplicationException("Unable to find combo box field with name '" + this.FieldName + "' in PDF form");
                }

                PdfLoadedListItemCollection items = fld.SelectedItem;
                // An empty selection, whether null or a collection with no entries, yields
                // string.Empty instead of an exception; the session is reset on this early return
                // as well.
                if (items == null || items.Count == 0)
                {
                    Connector.SyncFusionReset();
                    return string.Empty;
                }

                // Only the first selected entry's Value is returned; with selected entries "A" and
                // "B", the result is "A".
                string ret = items[0].Value;

                Connector.SyncFusionReset();

                return ret;
            }
        }

        /// <summary>
        /// Items of the combo box.
        /// </summary>
        [Description("Items of the combo box.")]
        [Browsable(false)]
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Family)]
        public string[] Items
        {
            get
            {
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                Connector.SyncFusionStart();

                PdfLoadedComboBoxField fld = Connector.GetLoadedComboBoxField(this, true);
                if (fld == null)
                {
                    Connector.SyncFusionReset();
                    throw new ApplicationException("Unable to find combo box field with name '" + this.FieldName + "' in PDF form");
                }

                List<string> ret = new List<string>();
                // Copies the Value string of each entry in fld.Values in collection order, so an
                // empty collection gives an empty array.
                PdfLoadedListItemCollection items = fld.Values;
                foreach (PdfLoadedListItem item in items)
                {
                    ret.Add(item.Value);
                }

                Connector.SyncFusionReset();

                return ret.ToArray();
            }
        }
        /// <summary>
        /// Returns a bool if the form field has been created.
        /// </summary>
        [Description("Returns a bool if the form field has been created.")]
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Family)]
        [Browsable(false)]
        public override bool IsCreated
        {
            get
            {
                if (Connector == null)
                    return false;
                else
                {
                    // Passing false and testing for null lets this report false for a missing
                    // field without throwing, and the session is still reset afterwards.
                    Connector.SyncFusionStart();

                    bool ret = Connector.GetLoadedComboBoxField(this, false) != null;

                    Connector.SyncFusionReset();

                    return ret;
                }
            }
        }

        /// <summary>
        /// Select item in the combo box.
        /// </summary>
        [Description("Select item in the combo box.")]
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Family)]
        public void SelectItem(int index)
        {
            // Goes through the SelectedIndex setter, so selecting by index gets the same
            // permission check, session handling, appearance updates and dirty marking.
            SelectedIndex = index;
        }
    }
}
