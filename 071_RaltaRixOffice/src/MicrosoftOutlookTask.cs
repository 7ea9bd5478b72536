/*
 * Wraps one Outlook task item, reached through COM, in a designer component, and nearly every
 * property and method simply forwards to the single held _TaskItem field. The item comes from one
 * of two places: the wrapping constructor supplies it, or CreateOfficeInstance starts an Outlook
 * application and creates a fresh task item. ReleaseOfficeInstance closes that item without saving
 * and clears it, and New chains release and create in that order. Operations that yield another
 * task item (Copy, Move, Respond) hand back new wrappers around those items, or null when no task
 * item results. Apart from OutlookApplication, OutlookTask, Version and the release method,
 * members assume an item is held and dereference it without a check.
 */
using System;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;
using RaltaRix;
using RaltaRix.TypeManagement;

namespace RaltaRix.Office;

/// <summary>
/// RaltaRix stub for Microsoft Outlook Task Item.
/// </summary>
[global::System.Drawing.ToolboxBitmapAttribute(typeof(global::RaltaRix.Office.MicrosoftOutlookTask), "MicrosoftOutlookTask.ico")]
[global::System.ComponentModel.DescriptionAttribute("Provides access to Microsoft Outlook Task Item via COM PIA.")]
public class MicrosoftOutlookTask : MicrosoftOfficeBase
{
    /// <summary>
    /// The wrapped task item, shared by every member. It is null until the wrapping constructor or
    /// CreateOfficeInstance sets it, and ReleaseOfficeInstance sets it back to null.
    /// CreateOfficeInstance only creates an item while this is null, so at most one item is held at
    /// a time.
    /// </summary>
    private Microsoft.Office.Interop.Outlook._TaskItem mTaskItem;
    /// <summary>
    /// True only when the parameterless constructor was used. ReleaseOfficeInstance checks it to
    /// decide whether to force garbage collection after closing the item. Wrappers built around
    /// existing items leave it false, and that includes the ones returned by Copy, Move and
    /// Respond.
    /// </summary>
    private bool mManuallyCreated;

    /// <summary>
    /// Leaves mTaskItem null. An item must be created through New or CreateOfficeInstance before
    /// any pass-through member is used, because those members dereference mTaskItem without
    /// checking it.
    /// </summary>
    public MicrosoftOutlookTask()
    {
        mManuallyCreated = true;
    }

    /// <summary>
    /// Wraps an existing item and rejects null at once, so an instance built this way always starts
    /// with an item. It marks the instance as not manually created, which makes release skip the
    /// forced collection.
    /// </summary>
    public MicrosoftOutlookTask(Microsoft.Office.Interop.Outlook.TaskItem taskItem)
    {
        if (taskItem == null)
            throw new ArgumentNullException("taskItem");

        mTaskItem = taskItem;
        mManuallyCreated = false;
    }

    #region Properties and Events

    /// <summary>
    /// Unlike most members, this getter checks for a missing item and returns null instead of
    /// throwing. When an item is held, it reaches the application through that item, which is the
    /// only way back to the application object created in CreateOfficeInstance, since that object
    /// is stored nowhere else.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Microsoft Outlook COM instance.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.ADVANCED)]
    public Microsoft.Office.Interop.Outlook._Application OutlookApplication
    {
        get
        {
            if (mTaskItem != null)
                return mTaskItem.Application;

            return null;
        }
    }

    /// <summary>
    /// Returns the raw field, null included, so callers can use COM members that this class does
    /// not forward.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Microsoft Outlook task item COM instance.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.ADVANCED)]
    public Microsoft.Office.Interop.Outlook._TaskItem OutlookTask
    {
        get { return mTaskItem; }
    }

    /// <summary>
    /// From here on, properties read and write mTaskItem directly and keep no local copy. Every
    /// read therefore returns the item's current value, and every write reaches the item at once.
    /// Browsable(false) keeps them out of the property grid. DesignerSerializationVisibility.Hidden
    /// stops the designer from writing their values into generated code, since reading them needs a
    /// live item.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Actual effort spent on the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public int ActualWork
    {
        get { return mTaskItem.ActualWork; }
        set { mTaskItem.ActualWork = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Clear-text body of the Outlook task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string Body
    {
        get { return mTaskItem.Body; }
        set { mTaskItem.Body = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Text of the card data for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string CardData
    {
        get { return mTaskItem.CardData; }
        set { mTaskItem.CardData = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Categories assigned to the Outlook appointment.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string Categories
    {
        get { return mTaskItem.Categories; }
        set { mTaskItem.Categories = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates whether the task is completed.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool Complete
    {
        get { return mTaskItem.Complete; }
        set { mTaskItem.Complete = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Contact names associated with the Outlook task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string ContactNames
    {
        get { return mTaskItem.ContactNames; }
        set { mTaskItem.ContactNames = value; }
    }

    /// <summary>
    /// Read-only properties like this one have no setter and no serialization attribute. They
    /// report what the item holds and cannot be changed through the wrapper.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Returns creation date and time for the task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public DateTime CreationTime
    {
        get { return mTaskItem.CreationTime; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Completion date of the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public DateTime DateCompleted
    {
        get { return mTaskItem.DateCompleted; }
        set { mTaskItem.DateCompleted = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Delegation state of the task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public OlTaskDelegationState DelegationState
    {
        get { return mTaskItem.DelegationState; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Display name of the delegator for the task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string Delegator
    {
        get { return mTaskItem.Delegator; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Download state of the task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public OlDownloadState DownloadState
    {
        get { return mTaskItem.DownloadState; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Due date for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public DateTime DueDate
    {
        get { return mTaskItem.DueDate; }
        set { mTaskItem.DueDate = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates the relative importance level for the Outlook task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public OlImportance Importance
    {
        get { return mTaskItem.Importance; }
        set { mTaskItem.Importance = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Determines if the task is in conflict.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool IsConflict
    {
        get { return mTaskItem.IsConflict; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates if the task is a recurring task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool IsRecurring
    {
        get { return mTaskItem.IsRecurring; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Date and time that the Outlook task was last modified.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public DateTime LastModificationTime
    {
        get { return mTaskItem.LastModificationTime; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Owner for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string Owner
    {
        get { return mTaskItem.Owner; }
        set { mTaskItem.Owner = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Ownership state of the task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public OlTaskOwnership Ownership
    {
        get { return mTaskItem.Ownership; }
    }

    /// <summary>
    /// Passes the integer through unchanged. No range check is done here, so whatever value is
    /// given reaches the item as it is.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Percentage of the task completed at the current date and time.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public int PercentComplete
    {
        get { return mTaskItem.PercentComplete; }
        set { mTaskItem.PercentComplete = value; }
    }

    /// <summary>
    /// Returns the collection object the item gives back, without wrapping it.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Collection of all recipients for the Outlook task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public Recipients Recipients
    {
        get { return mTaskItem.Recipients; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates if the reminder overrides the default reminder behavior for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool ReminderOverrideDefault
    {
        get { return mTaskItem.ReminderOverrideDefault; }
        set { mTaskItem.ReminderOverrideDefault = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates if the reminder has been set for this task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool ReminderSet
    {
        get { return mTaskItem.ReminderSet; }
        set { mTaskItem.ReminderSet = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Date and time at which the reminder should occur for the specified task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public DateTime ReminderTime
    {
        get { return mTaskItem.ReminderTime; }
        set { mTaskItem.ReminderTime = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Overall status of the response to the specified task request.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public OlTaskResponse ResponseState
    {
        get { return mTaskItem.ResponseState; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Free-form text associating the owner of a task with a role for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string Role
    {
        get { return mTaskItem.Role; }
        set { mTaskItem.Role = value; }
    }

    /// <summary>
    /// Read-only. The wrapper keeps no change flag of its own, so this item flag is the only
    /// indication here of whether edits are pending.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates whether Outlook task has not been modified since the last save.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool Saved
    {
        get { return mTaskItem.Saved; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Microsoft Schedule+ priority for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string SchedulePlusPriority
    {
        get { return mTaskItem.SchedulePlusPriority; }
        set { mTaskItem.SchedulePlusPriority = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Sensitivity for the Outlook task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public OlSensitivity Sensitivity
    {
        get { return mTaskItem.Sensitivity; }
        set { mTaskItem.Sensitivity = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Start date for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public DateTime StartDate
    {
        get { return mTaskItem.StartDate; }
        set { mTaskItem.StartDate = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Status of the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public OlTaskStatus Status
    {
        get { return mTaskItem.Status; }
        set { mTaskItem.Status = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Semicolon-delimited display names for recipients who will receive status upon completion of the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string StatusOnCompletionRecipients
    {
        get { return mTaskItem.StatusOnCompletionRecipients; }
        set { mTaskItem.StatusOnCompletionRecipients = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Semicolon-delimited display names for recipients who receive status updates for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string StatusUpdateRecipients
    {
        get { return mTaskItem.StatusUpdateRecipients; }
        set { mTaskItem.StatusUpdateRecipients = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Subject for the Outlook task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public string Subject
    {
        get { return mTaskItem.Subject; }
        set { mTaskItem.Subject = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates whether task is a team task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool TeamTask
    {
        get { return mTaskItem.TeamTask; }
        set { mTaskItem.TeamTask = value; }
    }

    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Total work for the task.")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public int TotalWork
    {
        get { return mTaskItem.TotalWork; }
        set { mTaskItem.TotalWork = value; }
    }

    /// <summary>
    /// When Body is null, the getter returns true without asking the item; only when Body is
    /// non-null does it return the item's own flag. The setter has no such check. For example,
    /// setting false on an item whose Body is null still reads back as true.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Indicates whether Outlook task has not been opened (read).")]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool UnRead // body is null on new task
    {
        get
        {
            if (mTaskItem.Body == null)
                return true;

            return mTaskItem.UnRead;
        }
        set { mTaskItem.UnRead = value; }
    }

    #endregion

    #region Object Model Methods

    /// <summary>
    /// The object model methods below forward to mTaskItem in the same way as the properties, so
    /// they too need an item to be held.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Removes the recurrence settings and restores the single-occurrence state for a task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void ClearRecurrencePattern()
    {
        mTaskItem.ClearRecurrencePattern();
    }

    /// <summary>
    /// saveMode goes to Outlook unchanged, and ReleaseOfficeInstance makes the same call with
    /// olDiscard. Unlike release, this keeps mTaskItem, so afterwards the wrapper still points at
    /// the closed item.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Closes and optionally saves changes to the Outlook task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void Close(OlInspectorClose saveMode)
    {
        mTaskItem.Close(saveMode);
    }

    /// <summary>
    /// The copy comes back typed as object. Only a TaskItem result is wrapped, in a new wrapper
    /// whose mManuallyCreated is false; any other result gives null. This wrapper keeps its
    /// original item.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Creates another instance of this task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public MicrosoftOutlookTask Copy()
    {
        object newInstance = mTaskItem.Copy();
        if (newInstance is Microsoft.Office.Interop.Outlook.TaskItem)
            return new MicrosoftOutlookTask((Microsoft.Office.Interop.Outlook.TaskItem)newInstance);

        return null;
    }

    /// <summary>
    /// mTaskItem is not cleared here. Field checks such as the ones in OutlookApplication and
    /// Version therefore still find an item after deletion.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Deletes instance of this task. No access to this task should be made after calling this method.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void Delete()
    {
        mTaskItem.Delete();
    }

    /// <summary>
    /// modal is passed straight through to the item's Display call.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Displays a new Inspector for the task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void Display(global::System.Boolean modal)
    {
        mTaskItem.Display(modal);
    }

    /// <summary>
    /// Returns the pattern object from the item, without wrapping it.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Returns a recurrence pattern of a task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public RecurrencePattern GetRecurrencePattern()
    {
        return mTaskItem.GetRecurrencePattern();
    }

    [global::System.ComponentModel.DescriptionAttribute("Marks the task as completed.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void MarkComplete()
    {
        mTaskItem.MarkComplete();
    }

    /// <summary>
    /// Looks up the target by passing the item's session and the given folder string to
    /// OfficeHelper.GetMAPIFolder, then moves the item there. The moved item comes back in a new
    /// wrapper, or as null when the result is not a TaskItem. This wrapper's field still holds the
    /// reference it had before the move.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Moves this task to a new folder (use \\ character to separate sub-folders).")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public MicrosoftOutlookTask Move(string folder)
    {
        MAPIFolder targetFolder = OfficeHelper.GetMAPIFolder(mTaskItem.Session, folder);
        object newInstance = mTaskItem.Move(targetFolder);
        if (newInstance is Microsoft.Office.Interop.Outlook.TaskItem)
            return new MicrosoftOutlookTask((Microsoft.Office.Interop.Outlook.TaskItem)newInstance);

        return null;
    }

    /// <summary>
    /// Order matters here. CreateOfficeInstance does nothing while mTaskItem is set, so releasing
    /// first is what makes New produce a fresh item. The old item is closed with olDiscard, so any
    /// unsaved changes to it are dropped.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Creates a new task and assigns it to this instance.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void New()
    {
        // self-recycle first
        ReleaseOfficeInstance();

        // create office instance
        CreateOfficeInstance();
    }

    [global::System.ComponentModel.DescriptionAttribute("Prints the Outlook task using all default settings.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void PrintOut()
    {
        mTaskItem.PrintOut();
    }

    /// <summary>
    /// noUI and additionalTextDialog are passed to the item as given. A null result yields null
    /// instead of a wrapper; a non-null result gets a new wrapper with mManuallyCreated false.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Responds to a task request.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public MicrosoftOutlookTask Respond(OlTaskResponse response, object noUI, object additionalTextDialog)
    {
        TaskItem taskItem = mTaskItem.Respond(response, noUI, additionalTextDialog);
        if (taskItem != null)
            return new MicrosoftOutlookTask(taskItem);

        return null;
    }

    [global::System.ComponentModel.DescriptionAttribute("Saves this task to the current or pre-defined folder.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void Save()
    {
        mTaskItem.Save();
    }

    [global::System.ComponentModel.DescriptionAttribute("Sends this task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void Send()
    {
        mTaskItem.Send();
    }

    [global::System.ComponentModel.DescriptionAttribute("Displays the Show Categories dialog box, allowing to select categories that correspond to the subject of this task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void ShowCategoriesDialog()
    {
        mTaskItem.ShowCategoriesDialog();
    }

    /// <summary>
    /// Returns the item's result unchanged.
    /// </summary>
    [global::System.ComponentModel.DescriptionAttribute("Clears the current instance of a recurring task and sets the recurrence to the next instance of that task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public bool SkipRecurrence()
    {
        return mTaskItem.SkipRecurrence();
    }

    [global::System.ComponentModel.DescriptionAttribute("Sends a status report to all Cc recipients with the current status for the task.")]
    [MemberVisibilityAttribute(MemberVisibilityLevel.STANDARD)]
    public void StatusReport()
    {
        mTaskItem.StatusReport();
    }
    #endregion

    #region CustomMember Members

    /// <summary>
    /// Forwards to the base implementation and adds nothing tied to mTaskItem.
    /// </summary>
    [Browsable(false)]
    public override bool IsRunning
    {
        get { return base.IsRunning; }
    }

    /// <summary>
    /// Always reports visible and ignores assignments, so any code that toggles visibility has no
    /// effect on a task.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [MemberVisibilityAttribute(MemberVisibilityLevel.NOT_BROWSABLE)]
    public override bool Visible
    {
        get { return true; }
        set { }
    }

    /// <summary>
    /// Like OutlookApplication, this checks the field first. With no item it returns String.Empty
    /// instead of throwing; otherwise it reads the version through the item's application.
    /// </summary>
    [Browsable(false)]
    [global::System.ComponentModel.DescriptionAttribute("Microsoft Outlook version.")]
    public override string Version
    {
        get
        {
            if (mTaskItem != null)
                return mTaskItem.Application.Version;

            return String.Empty;
        }
    }

    /// <summary>
    /// Always true, matching CreateOfficeInstance below, which can create an item whenever none is
    /// held.
    /// </summary>
    [MemberVisibilityAttribute(MemberVisibilityLevel.NOT_BROWSABLE)]
    public override bool CanCreateOfficeInstance()
    {
        return true;
    }

    /// <summary>
    /// Does nothing when an item is already held. Otherwise EnsureOffice runs before the
    /// application object is created, and CreateItem is then asked for a task item. The as cast
    /// turns a result of any other type into null, which raises OfficeException and leaves
    /// mTaskItem null. The ApplicationClass reference is kept only through the item.
    /// </summary>
    [MemberVisibilityAttribute(MemberVisibilityLevel.NOT_BROWSABLE)]
    public override void CreateOfficeInstance()
    {
        if (mTaskItem == null)
        {
            EnsureOffice();

            var instance = new ApplicationClass();
            mTaskItem = instance.CreateItem(OlItemType.olTaskItem) as Microsoft.Office.Interop.Outlook._TaskItem;
            if (mTaskItem == null)
                throw new OfficeException("Failed to create an Outlook task item.");
        }
    }

    /// <summary>
    /// Returns at once when no item is held, so repeated calls after the first do nothing.
    /// </summary>
    [MemberVisibilityAttribute(MemberVisibilityLevel.NOT_BROWSABLE)]
    public override void ReleaseOfficeInstance()
    {
        // ensure instance is active
        if (mTaskItem == null)
            return;

        // The item is closed with olDiscard before the field is cleared, so unsaved edits are
        // thrown away. Clearing the field is what allows CreateOfficeInstance to create a new item
        // afterwards.
        mTaskItem.Close(OlInspectorClose.olDiscard);
        mTaskItem = null;

        // force garbage collection seems to unlock the attachment
        // file for movement before the next user action. this is
        // only a concern on manually created instances.
        if (mManuallyCreated)
        {
            // There are two collect-and-wait rounds because the first collection can queue
            // finalizers. Once those finalizers run, they release further objects, and the second
            // round reclaims them.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// mCheckOutlook is set before the base call, so the base method already sees it as true.
    /// </summary>
    [MemberVisibilityAttribute(MemberVisibilityLevel.NOT_BROWSABLE)]
    public override void OnInitializationComplete(object sender)
    {
        mCheckOutlook = true;
        base.OnInitializationComplete(sender);
    }

    #endregion
}
