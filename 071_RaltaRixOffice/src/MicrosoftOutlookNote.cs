/*
 * Wraps an Outlook note item through the interop assembly and forwards each property and method
 * straight to the COM note. An instance either wraps an existing NoteItem given to its
 * constructor, or it creates its own note through CreateOfficeInstance, which starts an Outlook
 * application and asks it for a new note item; New replaces the current note the same way. Only
 * OutlookApplication, OutlookNote and Version check mNoteItem for null, so every other member
 * needs a note to exist first. ReleaseOfficeInstance closes the note without saving and, for notes
 * the instance created itself, forces garbage collection so COM references are released.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

using Microsoft.Win32;

using RaltaRix;
using RaltaRix.TypeManagement;

namespace RaltaRix.Office
{
	/// <summary>
	/// Provides access to <b>Microsoft Outlook</b> Note object via its COM PIA.
	/// </summary>
	[ToolboxBitmap(typeof(MicrosoftOutlookNote), "MicrosoftOutlookNote.ico")]
    [Description("Provides access to Microsoft Outlook Note Item via COM PIA.")]
	public class MicrosoftOutlookNote: MicrosoftOfficeBase
	{	
		/// <summary>
		/// The wrapped COM note. It is null until a note is supplied or created, and null again
		/// after ReleaseOfficeInstance.
		/// </summary>
		private Microsoft.Office.Interop.Outlook._NoteItem mNoteItem;
        /// <summary>
        /// True only when the default constructor was used. ReleaseOfficeInstance runs its forced
        /// garbage collection only when this is true.
        /// </summary>
        private bool mManuallyCreated;
		
		public MicrosoftOutlookNote(): base()
		{
            // Manually created notes behave differently
            mManuallyCreated = true;
		}

        /// <summary>
        /// Wraps a note owned by the caller, so releasing this instance later skips the forced
        /// collection passes.
        /// </summary>
        public MicrosoftOutlookNote(Microsoft.Office.Interop.Outlook.NoteItem noteItem)
        {
            if (noteItem == null)
            {
                throw new ArgumentNullException("noteItem");
            }
            mNoteItem = noteItem;
            // Since it is not manually created...
            mManuallyCreated = false;
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Browsable(false)]
        [Description("Microsoft Outlook COM instance.")]
        public Microsoft.Office.Interop.Outlook._Application OutlookApplication
        {
            // Returns null when no note is held; otherwise it returns the application that owns
            // the note.
            get { return (mNoteItem != null) ? mNoteItem.Application : null; }
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Browsable(false)]
        [Description("Microsoft Outlook note item COM instance.")]
        public Microsoft.Office.Interop.Outlook._NoteItem OutlookNote
        {
            get { return mNoteItem; }
        }



        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [Description("Clear-text body of the Outlook note.")]
        public string Body
        {
            // Like the other forwarding members, this throws NullReferenceException when no note
            // is held.
            get { return mNoteItem.Body; }
            set { mNoteItem.Body = value; }
        }

        [MemberVisibility( MemberVisibilityLevel.Default )]
        [Browsable( false )]
        [Description( "Categories assigned to the Outlook note." )]
        [DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
        public string Categories
        {
            get { return mNoteItem.Categories; }
            set { mNoteItem.Categories = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Returns creation date and time for the message.")]
        public DateTime CreationTime
        {
            get { return mNoteItem.CreationTime; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Download state of the note.")]
        public Microsoft.Office.Interop.Outlook.OlDownloadState DownloadState
        {
            get { return mNoteItem.DownloadState; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Height (in pixels) of the note window.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public int Height
        {
            get { return mNoteItem.Height; }
            set { mNoteItem.Height = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Date and time that the Outlook note was last modified.")]
        public DateTime LastModificationTime
        {
            get { return mNoteItem.LastModificationTime; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Position (in pixels) of the left edge of a note window.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public int Left
        {
            get { return mNoteItem.Left; }
            set { mNoteItem.Left = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Indicates whether Outlook note has not been modified since the last save.")]
        public bool Saved
        {
            get { return mNoteItem.Saved; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Subject for the Outlook note. Outlook normally exposes first body line as subject.")]
        public string Subject
        {
            // There is no setter here, so the subject can only be read through this wrapper.
            get { return mNoteItem.Subject; }
        }
        
        
        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Position (in pixels) of the top edge of a note window.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public int Top
        {
            get { return mNoteItem.Top; }
            set { mNoteItem.Top = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Browsable(false)]
        [Description("Width (in pixels) of the note window.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public int Width
        {
            get { return mNoteItem.Width; }
            set { mNoteItem.Width = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Closes and optionally saves changes to the note.")]
        public void Close(Microsoft.Office.Interop.Outlook.OlInspectorClose saveMode)
        {
            // The saveMode argument decides whether Outlook saves, discards or asks about changes
            // while closing.
            mNoteItem.Close(saveMode);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Creates another instance of this note.")]
        public MicrosoftOutlookNote Copy()
        {
            // Outlook's Copy returns a plain object. Anything other than a NoteItem gives null,
            // and a real copy is wrapped as not self-created.
            object result = mNoteItem.Copy();
            return (result is Microsoft.Office.Interop.Outlook.NoteItem)
                 ? new MicrosoftOutlookNote((Microsoft.Office.Interop.Outlook.NoteItem)result) 
                 : null;
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Displays a new Inspector for the note.")]
        public void Display(bool modal)
        {
            mNoteItem.Display(modal);
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Moves this note to a new folder (use \\ character to separate sub-folders).")]
        public MicrosoftOutlookNote Move(string folder)
        {
            // The folder path, with sub-folders separated by backslashes, is resolved against the
            // note's own session.
            Microsoft.Office.Interop.Outlook.MAPIFolder destination = OfficeHelper.GetMAPIFolder(mNoteItem.Session, folder);
            object result = mNoteItem.Move(destination);
            // The moved item is wrapped in a new instance, and this instance keeps its existing
            // mNoteItem reference unchanged.
            return (result is Microsoft.Office.Interop.Outlook.NoteItem)
                ? new MicrosoftOutlookNote((Microsoft.Office.Interop.Outlook.NoteItem)result)
                : null;
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Creates a new note and assigns it to this instance.")]
        public void New()
        {
            // Releasing first is required: CreateOfficeInstance does nothing while mNoteItem is
            // non-null, so without it New would keep the old note. The old note is closed with its
            // unsaved changes discarded.
            ReleaseOfficeInstance();
            CreateOfficeInstance();
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Prints the Outlook note using all default settings.")]
        public void PrintOut()
        {
            mNoteItem.PrintOut();
        }

        [MemberVisibility(MemberVisibilityLevel.Default)]
        [Description("Saves this note to the current or pre-defined folder.")]
        public void Save()
        {
            mNoteItem.Save();
        }

		[Browsable(false)]
		public override bool IsRunning
		{
            get { return base.IsRunning; }
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Visible
        {
            // Always reports true, and the setter ignores any value assigned.
            get { return true; }
            set{}
        }

		[Browsable(false)]
		[Description("Microsoft Outlook version.")]
		public override string Version
		{
            // Returns an empty string when no note is held, because there is then no application
            // to ask.
            get { return (mNoteItem != null) ? mNoteItem.Application.Version : string.Empty; }
        }


		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override bool CanCreateOfficeInstance()
		{
			// Always allows creation; no precondition is checked here.
			return true;
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override void CreateOfficeInstance()
		{
            // Does nothing when a note already exists, so repeated calls keep the current note.
            if (mNoteItem == null)
            {
                this.EnsureOffice();

                // A new Application instance is created each time a note is created. It is not
                // stored, but stays reachable through mNoteItem.Application.
                Microsoft.Office.Interop.Outlook._Application outlook = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                mNoteItem = outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olNoteItem) as Microsoft.Office.Interop.Outlook._NoteItem;
                // The "as" cast gives null when CreateItem returns something other than a note,
                // and that case is raised as an OfficeException.
                if (mNoteItem == null)
                {
                    throw new OfficeException("Failed to create an Outlook note item.");
                }
            }
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override void ReleaseOfficeInstance()
        {
            if (mNoteItem == null)
            {
                return;
            }

            // olDiscard closes without saving, so any edits not written by Save are lost here.
            mNoteItem.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
            mNoteItem = null;
            if (mManuallyCreated)
            {
                // The first collect queues finalizers for unreachable COM wrappers and the wait
                // runs them. The second round then collects whatever those finalizers freed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override void OnInitializationComplete(object sender)
        {
            // The flag is set before calling the base handler so that handler already sees it set.
            mCheckOutlook = true;
            base.OnInitializationComplete(sender);
        }
    }
}
