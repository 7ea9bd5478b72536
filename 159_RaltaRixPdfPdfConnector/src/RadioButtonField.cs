/*
 * Represents one button of a radio button group form field. The button keeps no checked state of
 * its own. Checked and GroupIndex are worked out from the parent RadioButtonGroupField, and a
 * button counts as checked when the group's SelectedIndex equals its position in the group's
 * AllFields. The PdfConnector is found by walking up from the group to its DocumentType and then
 * to that document's parent. IsCreated requires the connector to hold an acro field for this
 * button.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;

using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.RadioButton))]
    [DesignerCategory("Code"), ToolboxItem(false)]
    [DefaultConnectableMember("Checked", System.Reflection.MemberTypes.Property)]
    public class RadioButtonField : FormField
    {
        #region Constructors

        public RadioButtonField()
        {
        }

        public RadioButtonField(string groupFieldName, int count, int pageNumber, float left, float right, float top, float bottom)
            : base(groupFieldName, pageNumber, left, right, top, bottom)
        {
            // Builds the friendly name from the group's field name and the given number.
            FriendlyName = CreateRadiobuttonName(FieldName, count);
        }

        public RadioButtonField(RadioButtonField field)
        : base(field)
        {
            // Takes the number from GroupIndex, which throws unless the copy is created and its
            // Parent is a RadioButtonGroupField.
            FriendlyName = CreateRadiobuttonName(FieldName, GroupIndex);
        }

        #endregion

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Cloned)]
        public override PdfConnector Connector
        {
            // Once disposed, this returns null without touching the cache. Otherwise it walks the
            // parent chain only while nothing is cached. A missing link returns null and caches
            // nothing, so later calls try the walk again.
            get
            {
                if (IsDisposed)
                    return null;

                if (mConnector == null)
                {
                    var group = this.Parent as RadioButtonGroupField;
                    if (group == null)
                        return null;

                    var doc = group.Parent as DocumentType;
                    if (doc == null)
                        return null;

                    mConnector = doc.Parent as PdfConnector;
                }

                return mConnector;
            }
        }
        PdfConnector mConnector;

        [Description("Value indicating whether the radio button is checked.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Checked
        {
            get
            {
                if (!IsCreated)
                    throw new DocumentTypeValueNotCreatedException(this);

                var parent = Parent as RadioButtonGroupField;
                if (parent == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                return parent.SelectedIndex == GroupIndex;
            }
            // Setting true selects this button in the group. Setting false clears the group only
            // when this button is the selected one, so unchecking a button that is not selected
            // leaves the group's choice as it is. ValidateCanModify runs before the parent is
            // checked.
            set
            {
                if (!IsCreated)
                    throw new DocumentTypeValueNotCreatedException(this);

                Connector.ValidateCanModify(this);

                var parent = Parent as RadioButtonGroupField;
                if (parent == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                if (value)
                {
                    parent.SelectedIndex = GroupIndex;
                }
                else if (parent.SelectedIndex == GroupIndex)
                {
                    parent.SelectedIndex = -1;
                }
            }
        }

        [Description("Index of this radio button within the radio button group.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int GroupIndex
        {
            get
            {
                if (!IsCreated)
                    throw new DocumentTypeValueNotCreatedException(this);

                var parent = Parent as RadioButtonGroupField;
                if (parent == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                // List.IndexOf gives -1 when the parent's AllFields does not contain this button.
                var index = parent.AllFields.IndexOf(this);

                return index;
            }
        }

        [Description("Returns a bool if the form field has been created."), MemberVisibility(MemberVisibilityLevel.Custom), Browsable(false)]
        public override bool IsCreated
        {
            get
            {
                // True only when a connector exists and it returns a non-null acro field for this
                // button.
                if (Connector == null)
                    return false;
                return Connector.GetAcroField(this, false) != null;
            }
        } // ------ override FormField ------- //

        #region Internal methods

        /// <summary>
        /// Example: group "Options" with button number 2 gives "Options_RadioButton_2".
        /// </summary>
        public static string CreateRadiobuttonName(string groupName, int buttonNumber)
        {
            return $"{groupName}_RadioButton_{buttonNumber}";
        }

        #endregion
    }
}
