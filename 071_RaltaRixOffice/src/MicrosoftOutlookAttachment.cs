/*
 * Wraps one Outlook Attachment COM object. FileName, PathName and Size are read straight from it
 * on each access, and Delete and SaveAsFile forward to it. The constructor rejects null, so every
 * member dereferences the field without further checks.
 */
using System;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;
using RaltaRix.TypeManagement;

namespace RaltaRix.Office
{
    public class MicrosoftOutlookAttachment
    {
        /// <summary>
        /// Set once by the constructor and never reassigned; the constructor's null check is its
        /// only validation.
        /// </summary>
        private Attachment mAttachment;

        public MicrosoftOutlookAttachment(Attachment attachment)
        {
            if(attachment == null)
                throw new ArgumentNullException("attachment");
            mAttachment = attachment;
        }

        #region Properties

        /// <summary>
        /// Gets a string that represents the file name of the attachment.
        /// </summary>
        [Browsable(false)]
        [Description("File name of the attachment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string FileName
        {
            get { return mAttachment.FileName; }
        }

        /// <summary>
        /// Gets a string that represents the full path to the linked attached file.
        /// </summary>
        [Browsable(false)]
        [Description("Full path to the linked attached file.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string PathName
        {
            get { return mAttachment.PathName; }
        }


        /// <summary>
        /// Gets a value indicating the size in bytes of the attachment.
        /// <remarks>Supported on Office 2010 and up.</remarks>
        /// </summary>
        [Browsable(false)]
        [Description("Size (in bytes) of the attachment. Supported on Office 2010 and up.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Int32 Size
        {
            // The wrapper does no unit conversion, so a value of 2048 means 2048 bytes.
            get { return mAttachment.Size; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Deletes this attachment object from the collection.
        /// </summary>
        [Description("Deletes an object from the collection.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void Delete()
        {
            // The field is not cleared, so the wrapper keeps referring to this attachment after it
            // is deleted.
            mAttachment.Delete();
        }


        /// <summary>
        /// Saves the attachment to the specific file name.
        /// </summary>
        [Description("Saves the attachment to the specified file name.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void SaveAsFile(string fileName)
        {
            // fileName is passed on unchecked, so path handling is left to Outlook.
            mAttachment.SaveAsFile(fileName);
        }

        #endregion
    }
}
