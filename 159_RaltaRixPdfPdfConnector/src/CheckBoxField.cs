/*
 * Exposes a PDF check box form field as a bool Checked property that reads and writes through the
 * owning Connector, which looks up the PdfSharp PdfCheckBoxField for this field. A write first
 * passes Connector.ValidateCanModify, then sets the value, calls AssureNeedAppearances and finally
 * MarkDirty. IsCreated tells whether the Connector can find the field at all.
 */
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace RaltaRix.Pdf.PdfConnector
{
    [ToolboxBitmap(typeof(CheckBox))]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    [DefaultConnectableMember("Checked", System.Reflection.MemberTypes.Property)]
    public class CheckBoxField : FormField
    {
        public CheckBoxField()
        {

        }

        public CheckBoxField(string fieldName, int pageNumber, float left, float right, float top, float bottom) : base(fieldName, pageNumber, left, right, top, bottom)
        {

        }

        public CheckBoxField(CheckBoxField field)
            : base(field)
        {
        }

        /// <summary>
        /// Bool respresnting the state of the checkbox.
        /// </summary>
        [Description("Bool respresnting the state of the checkbox.")]
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Family)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Checked
        {
            get
            {
                // Without a Connector there is no backing document, so reading or writing throws
                // instead of returning a default; IsCreated returns false in this case.
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                // Passing true here while IsCreated passes false and compares with null; this
                // getter uses the result directly.
                PdfCheckBoxField fld = Connector.GetCheckBoxField(this, true);

                return fld.Checked;
            }
            set
            {
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                // ValidateCanModify runs before the field is fetched or changed, so any rejection
                // happens before the PDF is touched.
                Connector.ValidateCanModify(this);

                PdfCheckBoxField @field = Connector.GetCheckBoxField(this, true);
                PdfDocument doc = @field.Owner;

                @field.Checked = value;

                //update need appearances flag in PDF
                Connector.AssureNeedAppearances();

                // Called last, after the value and the need-appearances flag are both updated.
                Connector.MarkDirty();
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
                // Returns false rather than throwing when no Connector is attached, so callers can
                // test for creation before touching Checked.
                if (Connector == null)
                    return false;
                else
                    return Connector.GetCheckBoxField(this, false) != null;
            }
        }
    }
}
