/*
 * Represents a PDF form field as a document type value, identified by its field name plus an
 * optional nested path of integers rather than by its position. IsCreated, GetAnnotationPosition
 * and the read-only check all work against the open connector. The first two scan every page's
 * PdfFormFields for an entry that IsSameAcroField matches, and GetAnnotationPosition copies that
 * entry's page and bounds both into its result and into this field. The IsSameAcroField overloads
 * let a field be matched against another FormField or a FormFieldIdentifier with the same rules.
 */
using System.ComponentModel;

using RaltaRix.TypeManagement;
using System.Xml.Serialization;
using RaltaRix.Diagnostics;


namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    /// Represents a Form Field in pdf file
    /// </summary>
    public class FormField : DocumentTypeValue
    {
        /* Public Properties */
        /// <summary>
        /// True if this Form Field exists in the current Pdf.
        /// </summary>
        [Description("True if this Form Field exists in the current Pdf.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public override bool IsCreated
        {
            get
            {
                // Returns false without scanning when this field's document type is not the one
                // the open connector detected. This check also ensures Connector is non-null for
                // the loop below.
                if (!IsDetectedDocumentTypeValue)
                {
                    return false;
                }

                // Position plays no part in the match, so a field whose bounds changed is still
                // found by name and nested path.
                foreach (PdfPage page in Connector.Pages)
                {
                    foreach (FormField @field in page.PdfFormFields)
                    {
                        if (IsSameAcroField(@field))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the field is read only.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public bool IsReadOnly
        {
            get
            {
                // Link fields report read-only without consulting the connector, so this check
                // must stay before the connector test.
                if (this is LinkField)
                {
                    return true;
                }
                // Unlike Flatten, a missing connector here raises
                // DocumentTypeValueNotCreatedException instead of returning a value.
                if (Connector == null)
                {
                    throw new DocumentTypeValueNotCreatedException(this);
                }
                return Connector.GetAcroField(this, true).ReadOnly;
            }
        }

        /// <summary>
        /// ID for this field
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public string FieldName { get; set; }

        /// <summary>
        /// Nested field path to field
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public int[] NestedPath { get; set; }

        /// <summary>
        /// Fields that are configured to be updated whenever this field is updated.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FormField[] SynchronizedFields { get; set; }

        /* Constructors */
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FormField()
        {
        }

        /// <summary>
        /// Creates a form field with the given name and position.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="pageNumber"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        public FormField(string fieldName, int pageNumber, float left, float right, float top, float bottom)
        {
            // FriendlyName starts as the field name and NestedPath is null, so this field only
            // matches others that also have no nested path.
            FieldName = fieldName;
            FriendlyName = fieldName;
            PageNumber = pageNumber;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            NestedPath = null;
        }

        /// <summary>
        /// Creates a copy of the given form field.
        /// </summary>
        /// <param name="field"></param>
        public FormField(FormField field)
        {
            // The NestedPath and SynchronizedFields arrays are shared with the source rather than
            // copied, so changing an element through one field affects the other.
            FieldName = field.FieldName;
            PageNumber = field.PageNumber;
            FriendlyName = field.FriendlyName; 
            Left = field.Left;
            Right = field.Right;
            Top = field.Top;
            Bottom = field.Bottom;
            NestedPath = field.NestedPath;
            SynchronizedFields = field.SynchronizedFields;
        }

        /// <summary>
        /// Creates a form field from a segment.
        /// </summary>
        /// <param name="segment"></param>
        internal FormField(PdfSegment segment)
        {
            // Like the name-and-position constructor, this leaves NestedPath null.
            FieldName = segment.FieldName;
            FriendlyName = FieldName;
            PageNumber = segment.PageNumber;
            Left = segment.Left;
            Right = segment.Right;
            Top = segment.Top;
            Bottom = segment.Bottom;
            NestedPath = null;
        }

        /* Overrides */
        #region Component
        /// <summary>
        ///     Use drawn points from existing form field.
        /// </summary>
        /// <param name="pageNumber">The page the form field exists on.</param>
        /// <param name="position">The position of the form field.</param>
        protected override void GetAnnotationPosition(out int pageNumber, out Position position)
        {
            // If no matching field is found, the result stays page 0 with an all-zero rectangle
            // and this field's own bounds are left unchanged.
            pageNumber = 0;
            position = new Position(0, 0, 0, 0);
            foreach (PdfPage page in Connector.Pages)
            {
                foreach (FormField pfField in page.PdfFormFields)
                {
                    if (IsSameAcroField(pfField))
                    {
                        // This field's stored page and bounds are refreshed from the document's
                        // copy as a side effect. Reading annotations therefore keeps Left, Right,
                        // Top and Bottom in step with the PDF.
                        UpdatePosition(pfField);
                        pageNumber = pfField.PageNumber;
                        position.Left = pfField.Left;
                        position.Right = pfField.Right;
                        position.Top = pfField.Top;
                        position.Bottom = pfField.Bottom;
                        // The first match in page order wins; later pages are not scanned.
                        return;
                    }
                }
            }
        }

        #endregion

        /* Public Methods */

        /// <summary>
        /// Flatten the form field.
        /// </summary>
        /// <returns></returns>
        [Description("Flatten the form field.")]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public bool Flatten()
        {
            
            // A missing connector gives false instead of an exception.
            if (Connector == null)
            {
                return false;
            }

            return Connector.FlattenField(this);
        }

        /// <summary>
        /// Sets the position of this field
        /// </summary>
        /// <param name="field">The field to use for position info.</param>
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public void UpdatePosition(FormField field)
        {
            // A null source resets to page 1 and a zero rectangle, unlike the page 0 that
            // GetAnnotationPosition reports when nothing matches.
            if (field == null)
            {
                PageNumber = 1;
                Left = 0;
                Right = 0;
                Bottom = 0;
                Top = 0;
                return;
            }

            PageNumber = field.PageNumber;
            Left = field.Left;
            Right = field.Right;
            Bottom = field.Bottom;
            Top = field.Top;
        }

        /// <summary>
        /// Returns true if the name and nested path are the same
        /// </summary>
        /// <param name="compareField"></param>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public bool IsSameAcroField(FormField compareField)
        {
            // Names use string equality, which is case-sensitive. Two null paths count as the same
            // field, while a null and a non-null path never do, even an empty array.
            if (FieldName != compareField.FieldName) 
                return false;

            if (NestedPath == null)
            {
                if (compareField.NestedPath == null)
                {
                    return true;
                }
                else 
                {
                    return false; 
                }
            }

            if (compareField.NestedPath == null)
            {
                return false;
            }
            
            // Paths must agree in length and in every element. For example, [0, 2] matches [0, 2],
            // but not [0, 3] or [0].
            if (NestedPath.Length != compareField.NestedPath.Length)
            {
                return false;
            }

            for (int i = 0; i < NestedPath.Length; i++)
            {
                if (NestedPath[i] != compareField.NestedPath[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the name and nested path are the same
        /// </summary>
        /// <param name="compareField"></param>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public bool IsSameAcroField(FormFieldIdentifier compareField)
        {
            // Same rules as the FormField overload, applied to an identifier so stored identifiers
            // can be matched against live fields.
            if (FieldName != compareField.FieldName) 
                return false;

            if (NestedPath == null)
            {
                if (compareField.NestedPath == null)
                {
                    return true;
                }
                else 
                {
                    return false; 
                }
            }

            if (compareField.NestedPath == null)
            {
                return false;
            }
            
            if (NestedPath.Length != compareField.NestedPath.Length)
            {
                return false;
            }

            for (int i = 0; i < NestedPath.Length; i++)
            {
                if (NestedPath[i] != compareField.NestedPath[i])
                {
                    return false;
                }
            }
            return true;
        }


    }
}
