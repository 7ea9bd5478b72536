/*
 * Wraps a single Outlook appointment COM item in a designer-friendly component and forwards almost
 * every property and method straight to the held _AppointmentItem. The item comes from one of two
 * places. A caller can pass it to the AppointmentItem constructor. Otherwise, after the
 * parameterless constructor, CreateOfficeInstance starts an Outlook Application and asks it for a
 * new appointment, and New discards the current item and repeats that creation. Every member that
 * reads an appointment value or calls an appointment method dereferences the field without a
 * check, so with the parameterless constructor CreateOfficeInstance or New must run first. Copy
 * and Move wrap the COM object they get back in a fresh instance, while ReleaseOfficeInstance
 * closes the item without saving and drops the reference.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Office.Interop.Outlook;
using RaltaRix.TypeManagement;

namespace RaltaRix.Office
{
    /// <summary>
    /// Represents an Outlook <see cref="Application.CreateItem"/> result expected to be an
    /// <see cref="Application.CreateItem">AppointmentItem</see> instance.
    /// </summary>
    [ToolboxBitmap(typeof(MicrosoftOutlookAppointment), "MicrosoftOutlookAppointment.ico")]
    [Description("Provides access to Microsoft Outlook Appointment Item via COM PIA.")]
    public class MicrosoftOutlookAppointment : MicrosoftOfficeBase
    {
        /// <summary>
        /// The single COM appointment every member forwards to. It is null until a caller supplies
        /// one or CreateOfficeInstance creates one, and ReleaseOfficeInstance sets it back to null.
        /// Copy and Move never change it; they return other wrappers.
        /// </summary>
        private _AppointmentItem mAppointmentItem;
        /// <summary>
        /// True only when the parameterless constructor built this instance, and
        /// ReleaseOfficeInstance reads it to decide whether to force garbage collection. New does
        /// not change it, so a wrapper built around a caller's item keeps false even after New has
        /// replaced that item with one it created itself.
        /// </summary>
        private Boolean mManuallyCreated;

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftOutlookAppointment"/> class.
        /// </summary>
        public MicrosoftOutlookAppointment()
            :base()
        {
            // No COM item exists yet here, and the field stays null until CreateOfficeInstance or
            // New runs, so reading Subject or calling Save before then throws a
            // NullReferenceException at the field access.
            mManuallyCreated = true;
        }

        /// <summary>
        /// Acquires a given <see cref="AppointmentItem"/> COM instance
        /// </summary>
        /// <param name="appointmentItem">The <see cref="AppointmentItem"/> instance to export.</param>
        public MicrosoftOutlookAppointment(AppointmentItem appointmentItem)
            :base()
        {
            // Rejecting null here keeps the field non-null for caller-supplied items, since none
            // of the forwarding properties check it.
            if(appointmentItem == null)
                throw new ArgumentNullException("appointmentItem");
            // The caller's object is stored as is, and this wrapper touches its lifetime only
            // through the Close in ReleaseOfficeInstance.
            mAppointmentItem = appointmentItem;
            // False marks the item as supplied by the caller: ReleaseOfficeInstance still closes
            // it with olDiscard but skips the forced collection.
            mManuallyCreated = false;
        }

        #region Local Propertis

        /// <summary>
        /// Gets the Outlook COM <see cref="_Application">instance</see>.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft Outlook COM instance.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public _Application OutlookApplication
        {
            // Unlike the other properties this one tolerates a missing item and returns null
            // instead of throwing, so it can be read before CreateOfficeInstance.
            get { return mAppointmentItem == null ? null : mAppointmentItem.Application; }
        }


        /// <summary>
        /// Gets the <see cref="_AppointmentItem">Outlook appointment item</see> value.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft Outlook appointment item COM instance.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public _AppointmentItem OutlookAppointment
        {
            // Returns the raw field, null included; AppointmentItem below returns the same
            // reference.
            get { return mAppointmentItem; }
        }


        /// <summary>
        /// Gets or sets whether an appointment is an all-day event.
        /// </summary>
        [Browsable(false)]
        [Description("Indicates whether an appointment is an all-day event.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Boolean AllDayEvent
        {
            // Each get and set goes straight to the COM item with nothing cached in this wrapper,
            // so every access is a COM call that reflects the item's current value, and the same
            // pattern holds for every appointment property below. The Hidden serialization setting
            // keeps the designer from writing this value into generated code, where the setter
            // would run before any item exists.
            get { return mAppointmentItem.AllDayEvent; }
            set { mAppointmentItem.AllDayEvent = value; }
        }

        /// <summary>
        /// Gets the <see cref="AppointmentItem">Outlook appointment item</see> value.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft Outlook Appointment Item COM instance.")]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public _AppointmentItem AppointmentItem
        {
            // Same reference as OutlookAppointment. Both are get-only, so the held item can only
            // be replaced through the constructor, CreateOfficeInstance or New.
            get { return mAppointmentItem; }
        }


        /// <summary>
        /// Gets or sets the body text.
        /// </summary>
        [Browsable(false)]
        [Description("Clear-text body of the Outlook appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string Body
        {
            // Body is also the value UnRead checks for null before it consults the item's own
            // unread flag.
            get { return mAppointmentItem.Body; }
            set { mAppointmentItem.Body = value; }
        }


        /// <summary>
        /// Gets or sets the busy status of the user for the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Busy status of the user for the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public OlBusyStatus BusyStatus
        {
            get { return mAppointmentItem.BusyStatus; }
            set { mAppointmentItem.BusyStatus = value; }
        }

        /// <summary>
        /// Categories assigned to the Outlook appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Categories assigned to the Outlook appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string Categories
        {
            // Handed through as one string; this wrapper does not split it into separate
            // categories.
            get { return mAppointmentItem.Categories; }
            set { mAppointmentItem.Categories = value; }
        }

        /// <summary>
        /// Gets the creation date and time of the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Returns creation date and time for the appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public DateTime CreationTime
        {
            // Get-only here, like DownloadState, IsConflict, IsRecurring, LastModificationTime and
            // the other properties without a setter, and none of them carries the Hidden
            // serialization attribute since there is nothing for the designer to write back.
            get { return mAppointmentItem.CreationTime; }
        }

        /// <summary>
        /// Gets the DownloadState value.
        /// </summary>
        [Browsable(false)]
        [Description("Download state of the appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public OlDownloadState DownloadState
        {
            get { return mAppointmentItem.DownloadState; }
        }

        /// <summary>
        /// Gets or sets the duration (in minutes) of the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Duration (in minutes) of the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Int32 Duration
        {
            // The value is a count of minutes, passed through as Int32 with no range check in this
            // wrapper.
            get { return mAppointmentItem.Duration; }
            set { mAppointmentItem.Duration = value; }
        }


        /// <summary>
        /// Gets or sets the end date and time of an appointment.
        /// </summary>
        [Browsable(false)]
        [Description("End date and time of an appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public DateTime End
        {
            get { return mAppointmentItem.End; }
            set { mAppointmentItem.End = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the relative importance level for the Outlook appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Indicates the relative importance level for the Outlook appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public OlImportance Importance
        {
            get { return mAppointmentItem.Importance; }
            set { mAppointmentItem.Importance = value; }
        }


        /// <summary>
        /// Gets a value indicating whether the appointment is in conflict.
        /// </summary>
        [Browsable(false)]
        [Description("Determines if the appointment is in conflict.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Boolean IsConflict
        {
            get { return mAppointmentItem.IsConflict; }
        }


        /// <summary>
        /// Gets a value indicating whether the appointment is a recurring appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Indicates if the appointment is a recurring appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Boolean IsRecurring
        {
            get { return mAppointmentItem.IsRecurring; }
        }

        /// <summary>
        /// Gets the date and time that the Outlook appointment was last modified.
        /// </summary>
        [Browsable(false)]
        [Description("Date and time that the Outlook appointment was last modified.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public DateTime LastModificationTime
        {
            get { return mAppointmentItem.LastModificationTime; }
        }


        /// <summary>
        /// Gets or sets a specific office location (for example, Building 1 Room 1 or Suite 123)
        /// for the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Specific office location (for example, Building 1 Room 1 or Suite 123) for the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string Location
        {
            get { return mAppointmentItem.Location; }
            set { mAppointmentItem.Location = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the meeting status of the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Meeting status of the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public OlMeetingStatus MeetingStatus
        {
            get { return mAppointmentItem.MeetingStatus; }
            set { mAppointmentItem.MeetingStatus = value; }
        }


        /// <summary>
        /// Gets the URL for the Meeting Workspace that the appointment item is linked to.
        /// <remarks>Not supported on Office XP.</remarks>
        /// </summary>
        [Browsable(false)]
        [Description("URL for the Meeting Workspace that the appointment item is linked to. Not supported on Office XP.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string MeetingWorkspaceURL
        {
            get { return mAppointmentItem.MeetingWorkspaceURL; }
        }

        /// <summary>
        /// Gets or sets a display string of optional attendees names for the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Display string of optional attendees names for the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string OptionalAttendees
        {
            get { return mAppointmentItem.OptionalAttendees; }
            set { mAppointmentItem.OptionalAttendees = value; }
        }

        /// <summary>
        /// Gets the name of the organizer of the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Name of the organizer of the appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string Organizer
        {
            get { return mAppointmentItem.Organizer; }
        }

        /// <summary>
        /// Gets a collection of all recipients for the Outlook appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Collection of all recipients for the Outlook appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Recipients Recipients
        {
            // Returned as the bare COM Recipients collection rather than wrapped, so callers work
            // with the Outlook type directly.
            get { return mAppointmentItem.Recipients; }
        }

        /// <summary>
        /// Gets a value indicating the recurrence of the Outlook appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Recurrence of the Outlook appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public OlRecurrenceState RecurrenceState
        {
            get { return mAppointmentItem.RecurrenceState; }
        }

        /// <summary>
        /// Gets or sets a value indicating number of minutes the reminder should 
        /// occur prior to the start of the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Number of minutes the reminder should occur prior to the start of the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Int32 ReminderMinutesBeforeStart
        {
            // Minutes before Start, forwarded without any range check in this wrapper.
            get { return mAppointmentItem.ReminderMinutesBeforeStart; }
            set { mAppointmentItem.ReminderMinutesBeforeStart = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the reminder overrides the
        /// default reminder behavior for the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Indicates if the reminder overrides the default reminder behavior for the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Boolean ReminderOverrideDefault
        {
            get { return mAppointmentItem.ReminderOverrideDefault; }
            set { mAppointmentItem.ReminderOverrideDefault = value; }
        }

        /// <summary>
        /// Gets or sets the reply time for the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Reply time for the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public DateTime ReplyTime
        {
            get { return mAppointmentItem.ReplyTime; }
            set { mAppointmentItem.ReplyTime = value; }
        }

        /// <summary>
        /// Gets or sets the semi-colon delimited string of required attendee names
        /// for the meeting appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Semicolon-delimited of required attendee names for the meeting appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string RequiredAttendees
        {
            // The string is handed over unparsed; this wrapper never splits it on semicolons.
            get { return mAppointmentItem.RequiredAttendees; }
            set { mAppointmentItem.RequiredAttendees = value; }
        }

        /// <summary>
        /// Gets or sets the semi-colon delimited string of resource names for the meeting.
        /// </summary>
        [Browsable(false)]
        [Description("Semicolon-delimited resource names for the meeting.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string Resources
        {
            get { return mAppointmentItem.Resources; }
            set { mAppointmentItem.Resources = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the sender would like a response to the
        /// meeting request for the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Indicates if the sender would like a response to the meeting request for the appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Boolean ResponseRequested
        {
            get { return mAppointmentItem.ResponseRequested; }
            set { mAppointmentItem.ResponseRequested = value; }
        }

        /// <summary>
        /// Gets the overall status of the meeting for the current user for the appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Indicates the overall status of the meeting for the current user for the appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public OlResponseStatus ResponseStatus
        {
            get { return mAppointmentItem.ResponseStatus; }
        }

        /// <summary>
        /// Gets a value indicating whether Outlook appointment has not been modified since the last save.
        /// </summary>
        [Browsable(false)]
        [Description("Indicates whether Outlook appointment has not been modified since the last save.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Boolean Saved
        {
            // Reports the item's saved flag only. ReleaseOfficeInstance closes with olDiscard
            // regardless of it, so unsaved edits are lost unless Save, or Close with a saving
            // mode, runs first.
            get { return mAppointmentItem.Saved; }
        }


        /// <summary>
        /// Gets a value indicating the sensitivity for the Outlook appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Sensitivity for the Outlook appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public OlSensitivity Sensitivity
        {
            get { return mAppointmentItem.Sensitivity; }
            set { mAppointmentItem.Sensitivity = value; }
        }


        /// <summary>
        /// Gets or sets the start date and time of an appointment.
        /// </summary>
        [Browsable(false)]
        [Description("Start date and time of an appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public DateTime Start
        {
            // Start, End and Duration are written independently here, so any adjustment between
            // them happens inside the COM item, not in this wrapper.
            get { return mAppointmentItem.Start; }
            set { mAppointmentItem.Start = value; }
        }

        /// <summary>
        /// Gets or sets the Outlook appointment subject line.
        /// </summary>
        [Browsable(false)]
        [Description("Subject for the Outlook appointment.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public string Subject
        {
            get { return mAppointmentItem.Subject; }
            set { mAppointmentItem.Subject = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Outlook appointment has not been opened (read).
        /// </summary>
        [Browsable(false)]
        [Description("Indicates whether Outlook appointment has not been opened (read).")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public Boolean UnRead
        {
            get 
            {
                // When Body is null the getter reports true without asking the item, while the
                // setter always writes through. For example, after UnRead = false on an item whose
                // Body is null, reading UnRead still returns true.
                if(mAppointmentItem.Body == null)
                    return true;
                return mAppointmentItem.UnRead; 
            }
            set { mAppointmentItem.UnRead = value; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Removes the recurrence settings and restores the single-occurrence state for an appointment.
        /// </summary>
        [Description("Removes the recurrence settings and restores the single-occurrence state for an appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void ClearRecurrencePattern()
        {
            // Forwarded directly because the wrapper keeps no recurrence state of its own, so
            // IsRecurring and RecurrenceState read the result from the item afterwards.
            mAppointmentItem.ClearRecurrencePattern();
        }


        /// <summary>
        /// Closes and optionally saves changes to the Outlook message.
        /// </summary>
        [Description("Closes and optionally saves changes to the Outlook message.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void Close(OlInspectorClose saveMode)
        {
            // The field is left set after closing, so later property reads still go to the same
            // COM item; only ReleaseOfficeInstance clears it.
            mAppointmentItem.Close(saveMode);
        }

        /// <summary>
        /// Used to create an instance of this appointment.
        /// </summary>
        [Description("Creates another instance of this appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public MicrosoftOutlookAppointment Copy()
        {
            // Copy returns an untyped object, so its type is tested before wrapping.
            Object obj = mAppointmentItem.Copy();
            // The new wrapper goes through the caller-item constructor, so it is marked not
            // manually created and releasing it skips the forced collection.
            if(obj is AppointmentItem)
                return new MicrosoftOutlookAppointment((AppointmentItem)obj);
            // A result that is not an AppointmentItem yields null rather than an exception, so
            // callers must check the return value.
            return null;
        }

        /// <summary>
        /// Deletes an instance of this appointment. No access to this appointment should 
        /// be made after calling this method.
        /// </summary>
        [Description("Deletes instance of this appointment. No access to this appointment should be made after calling this method.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public new void Delete()
        {
            // Declared with new, so it hides rather than overrides the base Delete, and a call
            // through a MicrosoftOfficeBase reference runs the base version instead. The field is
            // not cleared, so the wrapper still holds the deleted item afterwards.
            mAppointmentItem.Delete();
        }

        
        /// <summary>
        /// Displays a new Inspector for the appointment.
        /// </summary>
        /// <param name="modal"><see langword="true"/> for modal.</param>
        [Description("Displays a new Inspector for the appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void Display(Boolean modal)
        {
            mAppointmentItem.Display(modal);
        }


        /// <summary>
        /// Used to forward this appointment.
        /// </summary>
        [Description("Forwards the appointment as a virtual calendar item.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public MicrosoftOutlookMail Forward()
        {
            // ForwardAsVcal yields a mail item, so the result is wrapped in MicrosoftOutlookMail
            // rather than in this class.
            return new MicrosoftOutlookMail(this.mAppointmentItem.ForwardAsVcal(), false);
        }

        /// <summary>
        /// Returns a recurrence pattern of an appointment.
        /// </summary>
        [Description("Returns a recurrence pattern of an appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public RecurrencePattern GetRecurrencePattern()
        {
            // Returned unwrapped, like Recipients.
            return mAppointmentItem.GetRecurrencePattern();
        }

        /// <summary>
        /// Moves the appointment to a different folder.
        /// </summary>
        /// <param name="folder">The sub-folder hierarchy in which to 
        /// move this appointment (use '\' character to separate sub-folders.</param>
        [Description("Moves this appointment to a new folder (use \\ character to separate sub-folders).")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public MicrosoftOutlookAppointment Move(string folder)
        {
            // The destination is resolved by OfficeHelper.GetMAPIFolder against the item's own
            // Session, so a path such as Calendar\Work is looked up in the stores of that session.
            MAPIFolder dest = OfficeHelper.GetMAPIFolder(mAppointmentItem.Session, folder);
            // Move hands back the moved item as a separate object, while this wrapper's field
            // keeps the reference it had before the move; callers continue with the returned
            // wrapper.
            Object obj =  mAppointmentItem.Move(dest);
            // As in Copy, a result of any other type gives null.
            if(obj is AppointmentItem)
                return new MicrosoftOutlookAppointment((AppointmentItem)obj);
            return null;
        }


        /// <summary>
        /// Creates a new appointment and assigns it to this instance.
        /// </summary>
        [Description("Creates a new appointment and assigns it to this instance.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void New()
        {
            // Release must come first: CreateOfficeInstance does nothing while the field is
            // non-null, so without it New would keep the old item. Unsaved changes on the old item
            // are discarded by the release.
            ReleaseOfficeInstance();
            CreateOfficeInstance();
        }

        /// <summary>
        /// Prints an Outlook appointment using all default settings.
        /// </summary>
        [Description("Prints the Outlook appointment using all default settings.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void PrintOut()
        {
            // PrintOut, Save, Send and ShowCategoriesDialog all forward without a null check, so
            // they need an item to exist.
            mAppointmentItem.PrintOut();
        }

        /// <summary>
        /// Responds to a meeting request.
        /// </summary>
        [Description("Responds to a meeting request.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public MeetingItem Respond(OlMeetingResponse response, object noUI, object additionalTextDialog)
        {
            // noUI and additionalTextDialog are passed to Outlook unchanged as objects, and the
            // MeetingItem comes back unwrapped.
            return mAppointmentItem.Respond(response, noUI, additionalTextDialog);
        }

        /// <summary>
        /// Saves this appointment to the current or pre-defined folder.
        /// </summary>
        [Description("Saves this appointment to the current or pre-defined folder.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void Save()
        {
            mAppointmentItem.Save();
        }

        /// <summary>
        /// Sends this appointment.
        /// </summary>
        [Description("Sends this appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void Send()
        {
            // The field keeps the sent item afterwards, so this wrapper still refers to it.
            mAppointmentItem.Send();
        }

        /// <summary>
        /// Displays the Show Categories dialog box, allowing to select categories that correspond
        /// to the subject of this appointment.
        /// </summary>
        [Description("Displays the Show Categories dialog box, allowing to select categories that correspond to the subject of this appointment.")]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public void ShowCategoriesDialog()
        {
            mAppointmentItem.ShowCategoriesDialog();
        }

        #endregion 
        #region IOfficeComponent Members

        /// <summary>
        /// Gets a value indicating whether the underlying
        /// COM application has been created.
        /// </summary>
        [Browsable(false)]
        public override Boolean IsRunning
        {
            // Defers to the base class and does not look at whether this wrapper holds an
            // appointment item.
            get { return base.IsRunning; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Outlook
        /// application window is visible.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public override Boolean Visible
        {
            // Always reports true, and assignments are ignored, so setting Visible from the
            // designer or from code has no effect on Outlook.
            get { return true; }
            set { }
        }

        /// <summary>
        /// Microsoft Outlook COM version.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft Outlook version.")]
        public override string Version
        {
            get
            {
                // Outlook is read only when an item is held, so asking for the version never
                // creates an Outlook instance; with no item the result is String.Empty.
                if(mAppointmentItem != null)
                {
                    return (mAppointmentItem.Application as _Application).Version;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Indicates whether this instance can insert a new Outlook instance.
        /// </summary>
        /// <returns>Flag indicating whether this instance can create a new Outlook appointment item.</returns>
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public override Boolean CanCreateOfficeInstance()
        {
            // Unconditionally true; CreateOfficeInstance reports failure by throwing
            // OfficeException instead.
            return true;
        }

        /// <summary>
        /// Instantiates the Outlook appointment item.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public override void CreateOfficeInstance()
        {
            // The guard makes repeated calls a no-op while an item is held, which is why New
            // releases first.
            if(mAppointmentItem == null)
            {
                // EnsureOffice from the base class runs before any COM object is created.
                EnsureOffice();
                // A fresh Application object is requested each time an item is created. It is not
                // stored, and later access goes through mAppointmentItem.Application.
                _Application app = new ApplicationClass();
                // The as cast leaves the field null if CreateItem returns anything other than an
                // _AppointmentItem, and the next check turns that into an exception.
                mAppointmentItem = app.CreateItem(OlItemType.olAppointmentItem) as _AppointmentItem;
                if(mAppointmentItem == null)
                    throw new OfficeException("Failed to create an Outlook appointment item.");
            }
        }

        /// <summary>
        /// Releases this Outlook appointment item.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public override void ReleaseOfficeInstance()
        {
            // With no item there is nothing to close, so a second release in a row returns here.
            if(mAppointmentItem == null) return;
            // olDiscard closes without saving, even for items supplied by a caller.
            mAppointmentItem.Close(OlInspectorClose.olDiscard);
            // Clearing the field lets CreateOfficeInstance build a new item and makes
            // OutlookApplication and Version return their empty results.
            mAppointmentItem = null;
            if(mManuallyCreated)
            {
                // Collecting, waiting for finalizers and repeating releases the runtime wrappers
                // of COM objects no longer referenced, such as the dropped appointment and the
                // Application created with it. The second round catches objects that became
                // unreachable only once the first round's finalizers ran.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public override void OnInitializationComplete(object sender)
        {
            // Sets the inherited mCheckOutlook flag before delegating, so it is already set when
            // the base handler runs.
            this.mCheckOutlook = true;
            base.OnInitializationComplete(sender);
        }

        #endregion

    }
}
