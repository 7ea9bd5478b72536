/*
 * Holds a serializable snapshot of a form field's identity and placement: the name and nested path
 * that IsSameAcroField compares, plus page, bounds and friendly name. It carries no connector,
 * site or synchronized fields. It can therefore be stored or copied apart from the component it
 * came from, and UpdatePosition refreshes its placement from a live FormField.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using RaltaRix.TypeManagement;



namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    /// Represents a FormField in pdf file
    /// </summary>
    [Serializable]
    public class FormFieldIdentifier : IDocumentTypeItem
    {
        /* Public Properties */

        /// <summary>
        /// ID for this field
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Nested field path to field
        /// </summary>
        public int[] NestedPath { get; set; }

        /* Constructors */
        public FormFieldIdentifier() 
        {
        }

        /// <summary>
        /// Creates an identifier from the given form field.
        /// </summary>
        /// <param name="field"></param>
        public FormFieldIdentifier(FormField field)
        {
            // SynchronizedFields is not carried over. NestedPath is shared with the field rather
            // than copied, so the identifier keeps matching that field only as long as neither
            // side changes the array's elements.
            FieldName = field.FieldName;
            PageNumber = field.PageNumber;
            FriendlyName = field.FriendlyName; 
            NestedPath = field.NestedPath;
            Left = field.Left;
            Right = field.Right;
            Top = field.Top;
            Bottom = field.Bottom;
        }

        /// <summary>
        /// Copies every property; the NestedPath array reference is shared with the source
        /// identifier.
        /// </summary>
        public FormFieldIdentifier(FormFieldIdentifier identifier)
        {
            FieldName = identifier.FieldName;
            PageNumber = identifier.PageNumber;
            FriendlyName = identifier.FriendlyName;
            NestedPath = identifier.NestedPath;
            Left = identifier.Left;
            Right = identifier.Right;
            Top = identifier.Top;
            Bottom = identifier.Bottom;
        }

        #region Component Data
        /// <summary>
        /// Page number of the area
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Bound on left-side of drawn text rectangle or area
        /// </summary>
        public Single Left { get; set; }

        /// <summary>
        /// Bound on right-side of drawn text rectangle or area
        /// </summary>
        public Single Right { get; set; }

        /// <summary>
        /// Bound on top of drawn text rectangle or area
        /// </summary>
        public Single Top { get; set; }

        /// <summary>
        /// Bound on bottom of drawn text rectangle or area
        /// </summary>
        public Single Bottom { get; set; }
        #endregion

        /// <summary>
        /// The Friendly name for the field.
        /// </summary>
        public string FriendlyName { get; set; }

        /* Public Methods */
        /// <summary>
        /// Sets the position of this field identifier
        /// </summary>
        /// <param name="field">The field to use for position info.</param>
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public void UpdatePosition(FormField field)
        {
            // A null field resets the placement to page 1 with a zero rectangle. FieldName,
            // NestedPath and FriendlyName are never changed here, so the identifier keeps matching
            // the same field.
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

    }
}
