/*
 * Models a file upload input, exposing its read-only flag, size and chosen file through the
 * InputElement of the Input base class, with each accessor calling VerifyElement first.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.ApplicationFramework;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.Controls
{
    /// <summary>
    /// Represents a file upload field.
    /// </summary>
    [ToolboxBitmap(typeof(FileUploadField), "TextBox.bmp"), DesignerCategory("Code"), ToolboxItem(false)]
    public class FileUploadField : Input
    {
        public FileUploadField(bool isTemporary)
            : base(isTemporary)
        {
        }

        public FileUploadField()
        {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public bool ReadOnly
        {
            get
            {
                VerifyElement();

                // The flag is forwarded to the element unchanged in both directions.
                return InputElement.ReadOnly;
            }
            set
            {
                VerifyElement();

                InputElement.ReadOnly = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public int Size
        {
            get
            {
                VerifyElement();
                // Size is forwarded to the element with no range check here.
                return InputElement.Size;
            }
            set
            {
                VerifyElement();
                InputElement.Size = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public string File
        {
            get
            {
                VerifyElement();
                // The chosen file is read from the element's value; File has no setter, so it
                // cannot be assigned through this control.
                return InputElement.Value;
            }
        }
    }
}
