/*
 * Reads text for a PDF landmark and can redact that landmark's area. The text comes either from a
 * fixed rectangle on the page or from text compiled around a located prompt. Text, Value and
 * UnfilteredText all go through GetValue. GetValue first returns any ModifiedValue, then uses the
 * floating search when IsFixedValue is false, and otherwise reads the rectangle through the
 * connector. If VarLengthText is set, the rectangle read is cut at that marker, and FilterOptions
 * runs only when the caller asks for filtering. Redact wraps the connector's RedactOne call in
 * SyncFusionStart and SyncFusionEnd, and calls SyncFusionReset if anything throws.
 */
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using System.Reflection;
using Syncfusion.Pdf.Graphics;
using System.Collections.Generic;

namespace RaltaRix.Pdf.PdfConnector
{
    ///<summary>
    ///Defines a text landmark.
    ///</summary>
    [ToolboxBitmap(typeof(TextBox))]
    [ToolboxItem(false)]
    [DefaultConnectableMember("Text", MemberTypes.Property)]
    public class TextLandmark : Landmark
    {
        public TextLandmark()
        {
            // Each constructor sets a non-null FilterOptions because GetValue reads
            // FilterOptions.IsFilteredValue without checking for null.
            FilterOptions = new FilterOptions();
        }

        public TextLandmark(Landmark landmark)
            : base(landmark)
        {
            FilterOptions = new FilterOptions();
        }

        public TextLandmark(TextLandmark landmark)
            : base((Landmark)landmark)
        {
            VarLengthText = landmark.VarLengthText;
            // A null source FilterOptions becomes a new default one. Otherwise a new FilterOptions
            // object is built from the source's instead of reusing the same reference.
            FilterOptions = landmark.FilterOptions == null ? new FilterOptions() : new FilterOptions(landmark.FilterOptions);
        }

        ///<summary>
        ///Gets or sets text to look for that indicates the accompanying value may vary in length, so the value must be captured in a different way.
        ///</summary>
        [MemberVisibility(MemberVisibilityLevel.Internal), Browsable(false)]
        public string VarLengthText { get; set; }

        ///<summary>
        ///Gets or sets filter options object associated with this landmark.
        ///</summary>
        [MemberVisibility(MemberVisibilityLevel.Internal), Browsable(false)]
        public FilterOptions FilterOptions { get; set; }

        ///<summary>
        ///Gets text found in the value area.
        ///</summary>
        [Description("Text found in the value area."), MemberVisibility(MemberVisibilityLevel.DefaultOn)]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Text
        {
            get
            {
                // Unlike Value, this throws when the landmark has not been created.
                if (!IsCreated)
                    throw new DocumentTypeValueNotCreatedException(this);
                // Reads the current rectangle (useStoredValueRect is false) and applies filtering.
                return GetValue(Connector, false, true);
            }
        }

        ///<summary>
        ///Gets the value of the item.
        ///</summary>
        [MemberVisibility(MemberVisibilityLevel.Internal), Browsable(false)]
        public override object Value
        {
            get
            {
                // Returns an empty string instead of throwing, so callers that read generic values
                // can query landmarks that are not created.
                if (!IsCreated)
                    return string.Empty;
                return GetValue(Connector, false, true);
            }
        }

        ///<summary>
        ///Gets unfiltered text found in the value area.
        ///</summary>
        [Description("Unfiltered text found in the value area."), MemberVisibility(MemberVisibilityLevel.DefaultOn)]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UnfilteredText
        {
            get
            {
                if (!IsCreated)
                    throw new DocumentTypeValueNotCreatedException(this);
                // Same read as Text but with filter set to false, so FilterOptions is skipped.
                // ModifiedValue and the VarLengthText cut still apply.
                return GetValue(Connector, false, false);
            }
        }

        ///<summary>
        ///Perform redaction for landmark.
        ///</summary>
        [Description("Perform redaction for landmark."), MemberVisibility(MemberVisibilityLevel.DefaultOn)]
        public bool Redact()
        {
            if (this.Connector == null)
                return false;
            // Uses the connector's RedactionColor. The null check above returns false before the
            // connector is used.
            return Redact(this.Connector.RedactionColor);
        }

        ///<summary>
        ///Perform redaction for landmark.
        ///</summary>
        [Description("Perform redaction for landmark."), MemberVisibility(MemberVisibilityLevel.DefaultOn)]
        public bool Redact(Color color)
        {
            if (this.Connector == null)
                return false;

            DocumentType type = this.Connector.DetectedDocumentType;
            if (type == null)
                return false;
            // Each missing precondition (no connector, no detected document type, not marked
            // ForRedaction) returns false without touching the document.
            if (!ForRedaction)
                return false;
            try
            {
                // If GetValueRect or RedactOne throws, SyncFusionEnd is skipped and the catch
                // calls SyncFusionReset instead.
                this.Connector.SyncFusionStart();
                var rect = this.GetValueRect(false);
                // PageNumber is passed as it is here, while GetValue passes PageNumber minus one
                // to GetTextInArea.
                Connector.RedactOne(this.PageNumber, (float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom, color);
                this.Connector.SyncFusionEnd();
                return true;
            }
            catch
            {
                this.Connector.SyncFusionReset();
                return false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override void CopyTo(Landmark destination)
        {
            base.CopyTo(destination);

            // Base fields are always copied. The text-specific fields are copied only when the
            // destination is also a TextLandmark.
            TextLandmark asText = destination as TextLandmark;
            if (asText == null)
                return;
            asText.VarLengthText = this.VarLengthText;
            asText.FilterOptions = new FilterOptions(this.FilterOptions);
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public string GetValue(PdfConnector connector, bool useStoredValueRect, bool filter)
        {
            // A ModifiedValue takes priority over everything, including the rectangle read and
            // filtering.
            if (ModifiedValue != null)
                return ModifiedValue;

            // Floating landmarks skip the rectangle, VarLengthText and FilterOptions, and can
            // return null.
            if (!IsFixedValue)
                return GetFloatingValue(connector);

            var valueRect = GetValueRect(useStoredValueRect);
            if (valueRect == null)
                return string.Empty;

            bool hasVarText = !string.IsNullOrEmpty(this.VarLengthText);
            // The arguments go in the order left, right, top, bottom. When VarLengthText is set, 0
            // is passed in place of the rectangle's bottom.
            var result = connector.GetTextInArea(PageNumber - 1, (float)valueRect.Left, (float)valueRect.Right, (float)valueRect.Top, hasVarText ? 0 : (float)valueRect.Bottom);
            // Null or empty text is returned without filtering.
            if (string.IsNullOrEmpty(result))
                return result;
            if(hasVarText)
            {
                //Test to see if the value has the landmark text in it
                int i = result.IndexOf(this.VarLengthText);
                // Example: with result "123 Main St Total" and VarLengthText "Total", i is 12 and
                // the result becomes "123 Main St " with its trailing space. If the marker is
                // absent, the full text is kept.
                if (i >= 0)
                    result = result.Substring(0, i);
            }
            if (filter && this.FilterOptions.IsFilteredValue)
                return this.FilterOptions.GetFilteredValue(result);
            return result;
        }

        private string GetFloatingValue(PdfConnector connector)
        {
            // Finds the prompt item the value is positioned against; if none is found, the value
            // is null.
            var promptItem = GetPromptPdfItem(connector);
            if (promptItem == null)
                return null;
            // Above and Below pass 0 and the orientation straight through. Right and Left use
            // ValueOrientation to choose between the single-line and multi-line compile methods.
            switch (ValueSearchPosition)
            {
                case SearchPosition.Above:
                    return connector.CompileValueAbove(promptItem, 0, WhitespaceEnd, WhitespaceBetweenLines, ValueOrientation);
                case SearchPosition.Below:
                    return connector.CompileValueBelow(promptItem, 0, WhitespaceEnd, WhitespaceBetweenLines, ValueOrientation);
                case SearchPosition.Right:
                    if (ValueOrientation == SearchOrientation.SingleLine)
                        return connector.CompileValueRight(promptItem, WhitespaceStart, WhitespaceEnd);
                    return connector.CompileMultiLineValueRight(promptItem, WhitespaceStart, WhitespaceEnd, WhitespaceBetweenLines);
                case SearchPosition.Left:
                    if (ValueOrientation == SearchOrientation.SingleLine)
                        return connector.CompileValueLeft(promptItem, WhitespaceStart, WhitespaceEnd);
                    return connector.CompileMultiLineValueLeft(promptItem, WhitespaceStart, WhitespaceEnd, WhitespaceBetweenLines);
            }
            // Any SearchPosition not handled above returns null.
            return null;
        }
    }
}
