/*
 * Exposes an optical mark on a PDF page as a boolean, taken either from the ModifiedValue text or
 * from recognition run through the parent DocumentType. GetIsCreated caches the creation state in
 * mIsCreated and subscribes once to the connector's FileOpened event, so that opening a file
 * clears the cache. GetAbbyyOpticalMark turns the landmark's value rectangle into a mark
 * description with its y values measured from the top of the page. GetValue uses that description
 * to run recognition itself on a single-page copy of the document.
 */
using System;
using Diagnostics = System.Diagnostics;
using Drawing = System.Drawing;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System.Windows;
using RaltaRix.OCR;
using System.IO;
using PdfSharp.Pdf;

namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    /// Represents a landmark on the pdf.
    /// </summary>
    [ToolboxBitmap(typeof(CheckBox))]
    [ToolboxItem(false), DefaultConnectableMember("Checked", MemberTypes.Property)]
    public class OmrLandmark : Landmark
    {
        #region Constructors

        public OmrLandmark() { }
        public OmrLandmark(Landmark landmark)
            : base(landmark)
        {
        }
        /// <summary>
        /// Also copies OpticalMarkType, which the constructor that takes a plain Landmark leaves at
        /// its default.
        /// </summary>
        public OmrLandmark(OmrLandmark landmark)
            : base(landmark)
        {
            OpticalMarkType = landmark.OpticalMarkType;
        }

        #endregion

        #region Values
        /// <summary>
        /// Ensures the FileOpened handler is attached at most once for each instance.
        /// </summary>
        bool mFileOpenedSubscribed;

        /// <summary>
        /// Returns true if this Landmark exists in the current Pdf. False otherwise.
        /// </summary>
        [Description("True if this Landmark exists in the current Pdf.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool IsCreated
        {
            // Returns only the cached flag and never starts a check, so it reads false until
            // GetIsCreated has stored a result.
            get
            {
                return mIsCreated.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets a bool respresnting the recognized state of the optical mark.
        /// </summary>
        /// <returns>True if the optical mark is "filled." False otherwise.</returns>
        [Description("Bool respresnting the recognized state of the optical mark.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Checked
        {
            // A non-null ModifiedValue takes precedence over recognition. bool.TryParse leaves the
            // value false for any text other than "true" or "false" (case-insensitive).
            get
            {
                if (ModifiedValue != null)
                {
                    bool value;
                    bool.TryParse(ModifiedValue, out value);
                    return value;
                }
                else
                {
                    // When the mark is not created, this throws, unlike Value, which returns
                    // false.
                    var mIsCreated = WaitForCreate();
                    if (!mIsCreated)
                    {
                        throw new DocumentTypeValueNotCreatedException(this);
                    }

                    //skip connector null, waitfor create takes care of this
                    var parent = Parent as DocumentType;
                    if (parent == null)
                    {
                        throw new DocumentTypeValueNotCreatedException(this);
                    }

                    // True only for the marked state; every other state reads as unchecked.
                    return (parent.GetOmrValue(this) == AbbyyOpticalMarkState.XOpticalMarkStateMarked); 
                }
            }
        }

        /// <summary>
        /// Gets a bool respresnting the recognized state of the optical mark.
        /// </summary>
        /// <returns>True if the optical mark is "filled." False otherwise.</returns>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Browsable(false)]
        public override object Value
        {
            // Same logic as Checked, but a mark that is not created yields false instead of
            // throwing. The result is returned as a boxed bool.
            get
            {
                if (ModifiedValue != null)
                {
                    bool value;
                    bool.TryParse(ModifiedValue, out value);
                    return value;
                }
                    
                var mIsCreated = WaitForCreate();
                if (!mIsCreated)
                {
                    return false;
                }

                //skip connector null, waitfor create takes care of this
                var parent = Parent as DocumentType;
                if (parent == null)
                {
                    throw new DocumentTypeValueNotCreatedException(this);
                }

                return (parent.GetOmrValue(this) == AbbyyOpticalMarkState.XOpticalMarkStateMarked);
            }
        }

        /// <summary>
        /// Gets the type of the optical mark.
        /// </summary>
        /// <value>The optical mark type.</value>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public AbbyyOpticalMarkType OpticalMarkType { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Waits for the OMR landmark to be created.
        /// </summary>
        [Description(" Waits for the OMR landmark to be created.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public bool WaitForCreate()
        {
            // Runs GetIsCreated without a time limit.
            return GetIsCreated();
        }

        /// <summary>
        /// Waits for the OMR landmark to be created, up to the given time.
        /// </summary>
        [Description(" Waits for the OMR landmark to be created.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public bool WaitForCreate(int miliseconds)
        {
            // A read that is still pending when the time runs out returns false without being
            // cached, so a later call tries again.
            return GetIsCreated(true, miliseconds);
        }

        /// <summary>
        /// OpticalMarkType is copied only when the destination is also an OmrLandmark.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public override void CopyTo(Landmark destination)
        {
            base.CopyTo(destination);

            var destOmrMark = destination as OmrLandmark;
            if (destOmrMark != null)
                destOmrMark.OpticalMarkType = OpticalMarkType;
        }

        /// <summary>
        /// Runs recognition directly on the landmark's page, without going through the parent's
        /// cached OMR value.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool GetValue(PdfConnector connector, bool useStoredValueRect, out string errorMessage)
        {
            AbbyyOpticalMark mark;
            if (!GetAbbyyOpticalMark(out mark, connector, useStoredValueRect, out errorMessage))
            {
                return false;
            }
            // Builds a page mask with a single true entry for ExtractToSingleFile. Example: a mark
            // on page index 3 of 5 gives {F,F,F,T,F}. The mark's PageIndex is then set to 0
            // because the extracted document holds only that page.
            var pageNumbers = new bool[connector.Pages.Length];

            //use the initial array for resizer array which contains all false values
            for (var i = 0; i < pageNumbers.Length; i++)
            {
                pageNumbers[i] = false;
            }

            //set the first page to true
            pageNumbers[mark.PageIndex] = true;

            //set the page number to 0 to match the resized page array
            mark.PageIndex = 0;

            using (var memoryStream = new MemoryStream())
            {
                // The extracted document is written to the memory stream, which is then passed to
                // RecognizeOpticalMarks with 300000 (5 * 1000 * 60) as the last argument.
                var document = connector.ExtractToSingleFile(pageNumbers);
                document.Save(memoryStream, false);
                if (!AbbyyHelper.RecognizeOpticalMarks(memoryStream, new[] { mark }, 5 * 1000 * 60))
                {
                    errorMessage = "Recognition Failed. Recognize marks returned false.";
                    return false;
                }
                errorMessage = string.Empty;
                return (mark.Result == AbbyyOpticalMarkState.XOpticalMarkStateMarked);
            }
        }

        /// <summary>
        /// Returns false with a message when the connector or the value rectangle is null. On
        /// success, mark is non-null and errorMessage is empty.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool GetAbbyyOpticalMark(out AbbyyOpticalMark mark, PdfConnector connector, bool useStoredValueRect, out string errorMessage)
        {
            mark = null;
            errorMessage = string.Empty;
            if (connector == null)
            {
                errorMessage = "Recognition Failed. Null Connector";
                return false;
            }

            var valueRect = GetValueRect(useStoredValueRect);

            if (valueRect == null)
            {
                errorMessage = "Recognition Failed. Null Value Rect";
                return false;
            }

            // PageNumber counts from 1, and Pages is indexed from 0.
            var pageIndex = PageNumber - 1;

            // The y values are flipped by subtracting them from the page's InternalHeight.
            // Example: with a height of 792 and a Top of 700, the value passed is 92.
            mark = new AbbyyOpticalMark(pageIndex,
                connector.Pages[pageIndex].InternalWidth, connector.Pages[pageIndex].InternalHeight,
                valueRect.Left, connector.Pages[pageIndex].InternalHeight - valueRect.Top,
                valueRect.Right, connector.Pages[pageIndex].InternalHeight - valueRect.Bottom, OpticalMarkType);
            return true;

        }

        /// <summary>
        /// Returns the cached result when there is one. With no connector it returns false without
        /// caching, so a call made after a connector is attached checks again.
        /// </summary>
        private bool GetIsCreated(bool useTimeOut = false, int miliseconds = 0)
        {
            //do not need to check if the connector is null because the is created property will
            //return false which is the correct representation of this

            if (mIsCreated != null)
            {
                return mIsCreated.GetValueOrDefault();
            }

            if (Connector == null)
            {
                return false;
            }

            if (!mFileOpenedSubscribed)
            {
                Connector.FileOpened += Connector_FileOpened;
                mFileOpenedSubscribed = true;
            }

            // A false result from the base check is cached until the next FileOpened event.
            if (!base.IsCreated)
            {
                mIsCreated = false;
                return false;
            }

            //use the paren to fireoff the reading of the landmark

            var parent = Parent as DocumentType;
            if (parent == null)
            {
                mIsCreated = false;
                return false;
            }
            
            // The timed path caches only a successful read, while the untimed path caches either
            // outcome.
            if (useTimeOut)
            {
                if (parent.GetOmrValue(this, miliseconds) == AbbyyOpticalMarkState.XOpticalMarkStateNotRead)
                {
                    return false;
                }
                mIsCreated = true;
            }
            else
            {
                mIsCreated = parent.GetOmrValue(this) != AbbyyOpticalMarkState.XOpticalMarkStateNotRead;
            }

            return mIsCreated.GetValueOrDefault();
        }

        /// <summary>
        /// Clearing the cache to null makes the next GetIsCreated call check the newly opened file
        /// again.
        /// </summary>
        void Connector_FileOpened(object sender, EventArgs e)
        {
            //just invalidate iscreated the next time it is called it will redetermine the value
            mIsCreated = null;
        }
        private bool? mIsCreated;
        #endregion
    }
}
