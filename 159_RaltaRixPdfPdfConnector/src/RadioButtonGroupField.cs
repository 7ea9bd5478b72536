/*
 * Represents a radio button group form field that owns its buttons in AllFields and reads and
 * writes the selection directly in the PDF acro field. The selection lives in the field's /V name
 * and in each kid widget's /AS appearance state. SelectedIndex therefore scans the /Kids array to
 * find, or set, the one kid whose state is not /Off. Renaming the group rewrites its buttons'
 * friendly names, and disposing the group disposes every button. Writes first pass the connector's
 * ValidateCanModify and end with AssureNeedAppearances and MarkDirty.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;

using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    [DesignerCategory("Code"), ToolboxItem(false)]
    [DefaultConnectableMember("SelectedIndex", System.Reflection.MemberTypes.Property)]
    public class RadioButtonGroupField : FormField
    {
        #region Constructors

        public RadioButtonGroupField()
        {
            AllFields = new List<RadioButtonField>();
        }

        public RadioButtonGroupField(string fieldName, int pageNumber, float left, float right, float top, float bottom)
            : base(fieldName, pageNumber, left, right, top, bottom)
        {
            AllFields = new List<RadioButtonField>();
        }

        public RadioButtonGroupField(RadioButtonGroupField group)
            : base(group)
        {
            // Assigns the same list instance rather than a copy, so the copy and the original
            // share their buttons.
            AllFields = group.AllFields;
        }

        /// <summary>
        /// Disposes the children only once, guarded by mIsDisposed, walking from the end of the
        /// list and skipping null entries. The base Dispose is always called afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !mIsDisposed)
            {
                mIsDisposed = true;

                for (int c = AllFields.Count - 1; c >= 0; c--)
                {
                    AllFields[c]?.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Cloned)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [ControlList(true)]
        public List<RadioButtonField> AllFields
            { get; internal set; }

        [MemberVisibility(MemberVisibilityLevel.Cloned)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string FriendlyName
        {
            get
            {
                return base.FriendlyName;
            }
            // Renames each button by replacing every occurrence of the old group name in its
            // friendly name. The old name falls back to the site name when no friendly name had
            // been set. Example: renaming "Group1" to "Choice" turns "Group1_RadioButton_0" into
            // "Choice_RadioButton_0".
            set
            {
                var oldName = base.FriendlyName;
                if (string.IsNullOrEmpty(oldName))
                {
                    oldName = Site?.Name;
                }
                base.FriendlyName = value;

                //Evaluate the AllFields as null just after deserialization, 
                //because of serialization order of properties.
                if (this.AllFields != null)
                {
                    foreach (var zone in AllFields)
                    {
                        // A button without a friendly name first takes its site name, so the
                        // replacement has text to work on.
                        if (zone.FriendlyName == null)
                            zone.FriendlyName = zone.Site?.Name;
                        zone.FriendlyName = zone.FriendlyName.Replace(oldName, value);
                    }
                }
            }
        }

        [Description("Selected index of the radio button.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedIndex
        {
            // Returns -1 when /V is missing or /Off, or when there is no /Kids array. Otherwise it
            // returns the index of the first kid whose /AS is a name other than /Off. Kids that
            // are not references to dictionaries are skipped but still counted, so the result is a
            // position within /Kids.
            get
            {
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                PdfAcroField acroField = Connector.GetAcroField(this, throwIfNotFound: true);

                var onMatch = acroField.Elements["/V"] as PdfName;
                if (onMatch == null || onMatch.Value == "/Off")
                    return -1;

                var buttons = acroField.Elements.GetArray("/Kids");
                if (buttons == null)
                    return -1;

                for (int i = 0, c = buttons.Elements.Count(); i < c; i++)
                {
                    var buttonRef = buttons.Elements[i] as PdfReference;
                    var buttonDict = buttonRef?.Value as PdfDictionary;
                    if (buttonDict != null)
                    {
                        var nameAndState = buttonDict.Elements["/AS"] as PdfName;
                        if (nameAndState != null && nameAndState.ToString() != "/Off")
                            return i;
                    }
                }
                return -1;
            }
            // The checks run in order: a missing connector throws
            // DocumentTypeValueNotCreatedException, then ValidateCanModify runs, then a missing
            // acro field throws, and finally values below -1 throw ArgumentOutOfRangeException.
            // With no /Kids array the setter returns before anything is marked dirty.
            set
            {
                if (Connector == null)
                    throw new DocumentTypeValueNotCreatedException(this);

                Connector.ValidateCanModify(this);

                PdfAcroField acroField = Connector.GetAcroField(this, throwIfNotFound: true);

                if (value < -1)
                    throw new ArgumentOutOfRangeException(nameof(value));

                var buttons = acroField.Elements.GetArray("/Kids");
                if (buttons == null)
                    return;   // Nothing to do.

                // For -1, every kid in /Kids gets /AS /Off and /V becomes /Off. The loop below
                // then matches no kid and only resets /AS on kids that have appearance states.
                if (value == -1)
                {
                    foreach (PdfItem item in buttons.Elements.Items)
                    {
                        var buttonRef = (PdfReference)item;
                        var buttonDict = buttonRef.Value as PdfDictionary;
                        if (buttonDict != null)
                            buttonDict.Elements["/AS"] = new PdfName("/Off");

                        acroField.Elements["/V"] = new PdfName("/Off");
                    }
                }

                for (int i = 0, c = buttons.Elements.Count(); i < c; i++)
                {
                    var buttonRef = buttons.Elements[i] as PdfReference;
                    var buttonDict = buttonRef?.Value as PdfDictionary;
                    if (buttonDict != null)
                    {
                        // Set highlight as off by default for non-matching elements.

                        // set on separately for the selected value.
                        var states = (buttonDict.Elements["/AP"] as PdfDictionary)?.Elements["/N"] as PdfDictionary;
                        // Kids without an /AP /N dictionary are left unchanged, because there is
                        // no on-state name to choose from.
                        if (states != null)
                        {
                            // A kid's on-state name is the first key in its normal appearance
                            // dictionary other than /Off. For example, with keys /Off and /B, the
                            // selected kid gets /AS /B and the field's /V becomes /B, while every
                            // other kid gets /AS /Off.
                            var onMatch = states.Elements.Keys.Where(x => !x.Equals("/Off")).FirstOrDefault();

                            if (value != i)
                            {
                                buttonDict.Elements["/AS"] = new PdfName("/Off");
                            }
                            else
                            {
                                buttonDict.Elements["/AS"] = new PdfName(onMatch);
                                acroField.Elements["/V"] = new PdfName(onMatch);
                            }
                        }
                    }
                }

                // Runs after every write that found a /Kids array, including -1 and values that
                // match no kid.
                Connector.AssureNeedAppearances();
                Connector.MarkDirty();
            }
        }

        [Description("Returns a bool if the form field has been created."), MemberVisibility(MemberVisibilityLevel.Custom), Browsable(false)]
        public override bool IsCreated
        {
            get
            {
                if (Connector == null)
                    return false;
                // True only when a connector exists and it returns a non-null acro field for this
                // group.
                return Connector.GetAcroField(this, false) != null;
            }
        } // ------ override FormField ------- //
    }
}
