/*
 * Carries notes between scripts, the interaction host and interaction providers. NotesService
 * exposes note operations to callers and turns each one into an event that providers handle, then
 * reads their answers back from the event args (Result, Notes, ErrorSaving). Saving and fetching
 * whole note sets go through host activities. RequestNotes and SaveNotes start "GetNotes" or
 * "SaveNotes" activities, and the host's ActivityStarted event routes them back to
 * ExecuteGetNotesLogic or ExecuteSaveNotesLogic. Those methods fire provider events, wait for them
 * through the execution tracker, and report through GetNotesCompleted or SaveNotesCompleted. The
 * list of interaction keys with a pending notes request is shared state, guarded by a lock and
 * pruned when an interaction closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Automation;
using Torrovio.RaltaRix;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Immutable note record whose values are all set once by the constructor. NoteKey is the value
    /// the lookup methods in NotesService compare against.
    /// </summary>
    public class Note
    {
        public string Text { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public string Author { get; private set; }
        public string NoteKey { get; private set; }
        public bool ReadOnly { get; private set; }

        public Note(string text, DateTime timeStamp, string author, string noteKey, bool readOnly)
        {
            Text = text;
            TimeStamp = timeStamp;
            Author = author;
            NoteKey = noteKey;
            ReadOnly = readOnly;
        }
    }

    /// <summary>
    /// Carries a single note operation to provider handlers. The same shape serves add, delete,
    /// replace, append, prepend and read-only changes, and fields an operation does not use hold
    /// placeholders such as empty text.
    /// </summary>
    public class NoteEventArgs : InteractionEventArgs
    {
        public string Text { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public string Author { get; private set; }
        public string NoteKey { get; private set; }
        public bool ReadOnly { get; private set; }

        // On EventHandler functions that return a bool 
        // for a result, using the Set Result field so that the 
        // bool can be initialized to false for things like the result
        // of AddNote(), which needs to auto-generate the 
        // proessed flag (true) and the noteId (the out parameter)
        public bool Result { get; set; }

        public NoteEventArgs(object interactionKey, string text, DateTime timeStamp, string author, string noteKey, bool readOnly)
            : base(interactionKey)
        {
            Text = text;
            TimeStamp = timeStamp;
            Author = author;
            NoteKey = noteKey;
            ReadOnly = readOnly;
            // Result starts false, so a call whose handlers never set it reports failure to the
            // caller.
            Result = false;
        }
    }

    /// <summary>
    /// Passed to OnSaveNote once per note, together with the transaction id that SaveNotes returned
    /// to the caller.
    /// </summary>
    public class SaveNoteEventArgs : NoteEventArgs
    {
        /// <summary>
        /// Typically an interaction provider sets this property to true in the event 
        /// that an error occurred saving the note to the client's system.  An error
        /// saving the note will result in the notes being retried later (typically 
        /// about every 30 seconds).
        /// </summary>
        public bool ErrorSaving { get; set; }
        public int TransactionId { get; private set; }

        public SaveNoteEventArgs(object interactionKey, string text, DateTime timeStamp, string author, string noteKey, bool readOnly, int transactionId)
            : base(interactionKey, text, timeStamp, author, noteKey, readOnly)
        {
            TransactionId = transactionId;
        }

        public SaveNoteEventArgs(object interactionKey, Note note, int transactionId)
            : base(interactionKey, note.Text, note.TimeStamp, note.Author, note.NoteKey, note.ReadOnly)
        {
            if (note == null)
            {
                throw new ArgumentNullException("note");
            }

            TransactionId = transactionId;
        }
    }

    /// <summary>
    /// Passed to OnSaveNotes with the batch of notes still unsaved after the per-note pass.
    /// </summary>
    public class SaveNotesEventArgs : InteractionEventArgs
    {
        /// <summary>
        /// Typically an interaction provider sets this property to true in the event 
        /// that an error occurred saving one or more notes to the client's system.  An error
        /// saving the notes will result in the notes being retried later (typically 
        /// about every 30 seconds).
        /// </summary>
        public bool ErrorSaving { get; set; }
        public ReadOnlyCollection<Note> Notes { get; private set; }
        public int TransactionId { get; private set; }

        public SaveNotesEventArgs(object interactionKey, IList<Note> notes, int transactionId)
            : base(interactionKey)
        {
            if (notes == null)
            {
                throw new ArgumentNullException("notes");
            }
            // ReadOnlyCollection wraps the given list without copying it. Handlers cannot change
            // it, but later changes made by the list's owner still show through Notes.
            Notes = new ReadOnlyCollection<Note>(notes);
            TransactionId = transactionId;
        }
    }

    /// <summary>
    /// Passed to OnGetNotes. Handlers add notes to the NotesList, which ExecuteGetNotesLogic
    /// serializes once they have all finished.
    /// </summary>
    public class GetNotesEventArgs : InteractionEventArgs
    {
        public NotesList NotesList { get; private set; }        

        // Create a new instance of NotesList
        // that an interaction provider can add the notes to.
        public GetNotesEventArgs(object interactionKey)
            : base(interactionKey)
        {
            this.NotesList = new NotesList();
        }
    }

    /// <summary>
    /// Handlers answer by assigning Notes, and every caller in NotesService reads a null value as
    /// "no notes".
    /// </summary>
    public class GetActiveNotesEventArgs : InteractionEventArgs
    {
        public List<Note> Notes { get; set; }

        public GetActiveNotesEventArgs(object interactionKey)
            : base(interactionKey)
        { }
    }

    /// <summary>
    /// Carries only the interaction key, because SyncNotes reads no answer back.
    /// </summary>
    public class SyncNotesEventArgs : InteractionEventArgs
    {
        public SyncNotesEventArgs(object interactionKey)
            : base(interactionKey)
        { }
    }

    /// <summary>
    /// Collects notes from providers during a GetNotes request and turns them into JSON through the
    /// interaction host.
    /// </summary>
    public class NotesList
    {

        /// <summary>
        /// Locked by AddNote and Clear, so handlers on different threads can add notes to the same
        /// list.
        /// </summary>
        private List<Note> mNotes = new List<Note>();

        [MemberVisibility(MemberVisibilityLevel.VisualStudio)]
        public void AddNote(string text, DateTime timeStamp, string author)
        {
            // These overloads fill in a null key and readOnly false, so notes added this way carry
            // no key for NoteExists or GetNote to match.
            AddNote(text, timeStamp, author, null, false);
        }

        [MemberVisibility(MemberVisibilityLevel.VisualStudio)]
        public void AddNote(string text, DateTime timeStamp, string author, string noteKey)
        {
            AddNote(text, timeStamp, author, noteKey, false);
        }

        [MemberVisibility(MemberVisibilityLevel.VisualStudio)]
        public void AddNote(string text, DateTime timeStamp, string author, string noteKey, bool readOnly)
        {
            lock (mNotes)
            {
                mNotes.Add(new Note(text, timeStamp, author, noteKey, readOnly));
            }
        }

        [MemberVisibility(MemberVisibilityLevel.VisualStudio)]
        public void Clear()
        {
            lock (mNotes)
            {
                mNotes.Clear();
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Runtime)]
        public string GetJson(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            // The host is looked up on each call. A provider that lacks IInteractionHost causes
            // ServiceNotAvailableException rather than a null result.
            IInteractionHost host = serviceProvider.GetService(typeof(IInteractionHost)) as IInteractionHost;
            if (host == null)
            {
                throw new ServiceNotAvailableException(typeof(IInteractionHost));
            }
            return host.JsonSerialize(mNotes);
        }
    }

    // We had to register the provider as both an INotesService and INotesController because
    // we have some user scripts that access the ObjectionModel.Contexts.Created["Notes"] and
    // cast it to INotesService.  If we cast the root interactions context to INotesService, 
    // the casting may be reversed in .NET and we would then unregister the services, so the
    // second registration is to satisfy this old method and PR_ activities that may refer
    // to the same thing.
    [Service(typeof(INotesService), ServiceType.PersistentSinglePerContainer, SupportedContainers.RoboticsAll)]
    [Service(typeof(INotesController), ServiceType.PersistentSinglePerContainer, SupportedContainers.RoboticsAll)]
    public class NotesService : INotesService, INotesController
    {
        #region Event declarations

        /// <summary>
        /// Report the outcome of the activity-based operations. They are raised from
        /// ExecuteSaveNotesLogic and ExecuteGetNotesLogic, and only when something is subscribed.
        /// </summary>
        public event EventHandler<SaveNotesCompletedEventArgs> SaveNotesCompleted;
        public event EventHandler<GetNotesCompletedEventArgs> GetNotesCompleted;

        // Events for the Interaction Provider to respond to
        public event EventHandler<NoteEventArgs> AddNoteRequested;
        /// <summary>
        /// Each request event is raised synchronously by the matching INotesService method, which
        /// then reads the handler's answer from the args.
        /// </summary>
        public event EventHandler<GetActiveNotesEventArgs> GetActiveNotesRequested;
        public event EventHandler<NoteEventArgs> SetNoteReadOnlyRequested;
        public event EventHandler<NoteEventArgs> DeleteNoteRequested;
        public event EventHandler<NoteEventArgs> ReplaceNoteRequested;
        public event EventHandler<NoteEventArgs> AppendNoteRequested;
        public event EventHandler<NoteEventArgs> PrependNoteRequested;
        public event EventHandler<SyncNotesEventArgs> SyncNotesRequested;

        /// <summary>
        /// These three are fired through the execution tracker while an activity runs, and the
        /// service waits for their handlers to finish.
        /// </summary>
        public event EventHandler<SaveNoteEventArgs> OnSaveNote;
        public event EventHandler<SaveNotesEventArgs> OnSaveNotes;
        public event EventHandler<GetNotesEventArgs> OnGetNotes;

        #endregion

        /// <summary>
        /// Interaction keys for which RequestNotes has been called. Contains and Remove compare
        /// with Equals, so string keys match by value.
        /// </summary>
        List<object> mGetNotesRequests = new List<object>();

        /// <summary>
        /// Parameter names shared by SaveNotes, which stores the values on the activity, and
        /// ExecuteSaveNotesLogic, which reads them back. Both sides must use the same names.
        /// </summary>
        const string TRANSACTION_ID_PARAM = "transactionId";
        const string NOTES_PARAM = "notes";

        /// <summary>
        /// Activity names used both to start activities and to route ActivityStarted back to the
        /// matching logic.
        /// </summary>
        const string SAVE_NOTES_ACTIVITY = "SaveNotes";
        const string GET_NOTES_ACTIVITY = "GetNotes";

        IInteractionHost mInteractionHost;
        IExecutionTracker mExecutionTracker;
        /// <summary>
        /// Only changed through Interlocked.Increment, so concurrent SaveNotes calls never receive
        /// the same id, and the first id is 1.
        /// </summary>
        int mSaveNotesTransactionId;
        IServiceProvider mServiceProvider;

        public NotesService(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mServiceProvider = serviceProvider;

            mInteractionHost = mServiceProvider.GetService(typeof(IInteractionHost)) as IInteractionHost;
            if (mInteractionHost == null)
            {
                throw new ServiceNotAvailableException(typeof(IInteractionHost));
            }

            mExecutionTracker = mServiceProvider.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
            if (mExecutionTracker == null)
            {
                throw new ServiceNotAvailableException(typeof(IExecutionTracker));
            }

            // Once subscribed, the service handles SaveNotes and GetNotes activities as soon as it
            // exists. If either required service is missing, the constructor throws before
            // reaching these lines.
            mInteractionHost.ActivityStarted += new EventHandler<ActivityEventArgs>(mInteractionHost_ActivityStarted);
            mInteractionHost.InteractionClosed += new EventHandler<InteractionEventArgs>(mInteractionHost_InteractionClosed);
        }

        #region INotesController Methods

        public NotesStatus GetRequestNotesStatus(string interactionKey)
        {
            if (interactionKey == null)
            {
                throw new ArgumentNullException("interactionKey");
            }

            // Keys never requested, or removed when their interaction closed, report NotRequested
            // without asking the host.
            lock (mGetNotesRequests)
            {
                if (!mGetNotesRequests.Contains(interactionKey))
                {
                    return NotesStatus.NotRequested;
                }
            }

            ActivityStatus activityStatus = mInteractionHost.GetActvityStatus(GET_NOTES_ACTIVITY, interactionKey);

            // For a requested key, a GetNotes activity that no longer exists is taken as finished.
            // A queued or running activity means the retrieval is in progress, and any other
            // status throws.
            if (activityStatus == ActivityStatus.DoesNotExist)
            {
                return NotesStatus.RetrievalComplete;
            }
            else if (activityStatus == ActivityStatus.InProcess || activityStatus == ActivityStatus.Queued)
            {
                return NotesStatus.InProgress;
            }

            //I don't think we should ever get here
            throw new ApplicationException("Unexpected Activity status: " + activityStatus.ToString());
        }

        public void RequestNotes(string interactionKey)
        {
            if (interactionKey == null)
            {
                throw new ArgumentNullException("interactionKey");
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The activity is started before the key is recorded. A repeated request starts
            // another activity but keeps only one entry in the list.
            mInteractionHost.StartActivityNow(GET_NOTES_ACTIVITY, parameters, interactionKey, false);

            lock (mGetNotesRequests)
            {
                if (!mGetNotesRequests.Contains(interactionKey))
                {
                    mGetNotesRequests.Add(interactionKey);
                }
            }
        }

        public int SaveNotes(string interactionKey, ICollection<Note> notes)
        {
            // Example: three calls return 1, 2 and 3. At int.MaxValue, Interlocked.Increment wraps
            // to int.MinValue rather than throwing.
            int transactionId = System.Threading.Interlocked.Increment(ref mSaveNotesTransactionId);
            Dictionary<string, object> parameters = new Dictionary<string, object>(2);
            parameters.Add(TRANSACTION_ID_PARAM, transactionId);
            // The notes are stored as an activity parameter under NOTES_PARAM, and
            // ExecuteSaveNotesLogic reads them back when the host starts the activity.
            parameters.Add(NOTES_PARAM, notes);
            mInteractionHost.StartActivityNow(SAVE_NOTES_ACTIVITY, parameters, interactionKey);
            // The id is returned as soon as the activity starts. The caller later matches it
            // against the transaction id carried by SaveNotesCompleted.
            return transactionId;
        }

        #endregion // Implementation of INotesController 

        #region INotesService Methods

        public void AddNote(string interactionKey, string text)
        {
            // With no handler attached nothing happens and no key is generated. Otherwise the note
            // is stamped with local time and Environment.UserName.
            if (AddNoteRequested != null)
            {
                string noteKey = Guid.NewGuid().ToString();
                AddNoteRequested(this, new NoteEventArgs(interactionKey, text, DateTime.Now, Environment.UserName, noteKey, false));
            }
        }

        public void AddNote(string interactionKey, string text, bool readOnly)
        {
            if (AddNoteRequested != null)
            {
                string noteKey = Guid.NewGuid().ToString();
                AddNoteRequested(this, new NoteEventArgs(interactionKey, text, DateTime.Now, Environment.UserName, noteKey, readOnly));
            }
        }

        public void AddNote(string interactionKey, string text, bool readOnly, out string noteKey)
        {
            // noteKey stays empty when no handler is attached. Otherwise it is the same fresh GUID
            // text the handlers receive, so the caller can later pass it to DeleteNote or
            // ReplaceNote.
            noteKey = string.Empty;
            if (AddNoteRequested != null)
            {
                string key = Guid.NewGuid().ToString();
                noteKey = key;
                AddNoteRequested(this, new NoteEventArgs(interactionKey, text, DateTime.Now, Environment.UserName, key, readOnly));
            }
        }

        public int GetActiveNotesCount(string interactionKey)
        {
            if (GetActiveNotesRequested == null)
            {
                return 0; // No listeners
            }

            // If several handlers assign Notes, each assignment replaces the previous one, so the
            // last handler's list is the one counted.
            GetActiveNotesEventArgs e = new GetActiveNotesEventArgs(interactionKey);
            GetActiveNotesRequested(this, e);

            if (e.Notes == null)
            {
                return 0;
            }

            return e.Notes.Count;
        }

        public List<Note> GetActiveNotes(string interactionKey)
        {
            if (GetActiveNotesRequested == null)
            {
                return new List<Note>(); // No listeners.  Article suggests not returning a null List.
            }

            GetActiveNotesEventArgs e = new GetActiveNotesEventArgs(interactionKey);
            GetActiveNotesRequested(this, e);

            if (e.Notes == null)
            {
                return new List<Note>(); // No listeners delgates or they declined to provide results.  Article suggests not returning a null List.
            }

            // The handler's own list is returned, not a copy.
            return e.Notes;
        }

        public bool NoteExists(string interactionKey, string noteKey)
        {
            if (GetActiveNotesRequested == null)
            {
                return false; // No listeners
            }

            GetActiveNotesEventArgs e = new GetActiveNotesEventArgs(interactionKey);
            GetActiveNotesRequested(this, e);

            if (e.Notes == null)
            {
                return false; // No listeners
            }

            foreach(Note note in e.Notes)
            {
                // Keys compare with ordinal, case-sensitive string equality, and the first match
                // decides.
                if (note.NoteKey == noteKey)
                {
                    return true;
                }
            }
            return false;
        }

        public bool GetNote(string interactionKey, string noteKey, out Note note)
        {
            // When the method returns false, the out note is this blank placeholder and never
            // null.
            note = new Note("", DateTime.Now, "", "", false);
            if (GetActiveNotesRequested == null)
            {
                return false;
            }

            GetActiveNotesEventArgs e = new GetActiveNotesEventArgs(interactionKey);
            GetActiveNotesRequested(this, e);

            if (e.Notes == null)
            {
                return false;
            }

            foreach (Note n in e.Notes)
            {
                if (n.NoteKey == noteKey)
                {
                    note = n;
                    return true;
                }
            }
            return false;
        }

        public bool SetNoteReadOnly(string interactionKey, string noteKey, bool readOnly)
        {
            if (SetNoteReadOnlyRequested == null)
            {
                return false; // No listeners
            }

            // Text is empty because only noteKey and readOnly matter for this request. The answer
            // is whatever a handler left in Result, which is false by default.
            NoteEventArgs e = new NoteEventArgs(interactionKey, "", DateTime.Now, Environment.UserName, noteKey, readOnly);
            SetNoteReadOnlyRequested(this, e);

            return e.Result;

        }

        public bool DeleteNote(string interactionKey, string noteKey)
        {
            if (DeleteNoteRequested == null)
            {
                return false; // No listeners
            }

            // As with SetNoteReadOnly, only the key is meaningful here, and the handler's Result
            // is returned.
            NoteEventArgs e = new NoteEventArgs(interactionKey, "", DateTime.Now, Environment.UserName, noteKey, false);
            DeleteNoteRequested(this, e);

            return e.Result;
        }

        public bool ReplaceNote(string interactionKey, string noteKey, string text)
        {
            if (ReplaceNoteRequested == null)
            {
                return false; // No listeners
            }

            // Replace, Append and Prepend differ only in the event they raise. Each passes the new
            // text and returns the handler's Result.
            NoteEventArgs e = new NoteEventArgs(interactionKey, text, DateTime.Now, Environment.UserName, noteKey, false);
            ReplaceNoteRequested(this, e);
            return e.Result;
        }

        public bool AppendNote(string interactionKey, string noteKey, string text)
        {
            if (AppendNoteRequested == null)
            {
                return false; // No listeners
            }

            NoteEventArgs e = new NoteEventArgs(interactionKey, text, DateTime.Now, Environment.UserName, noteKey, false);
            AppendNoteRequested(this, e);
            return e.Result;
        }

        public bool PrependNote(string interactionKey, string noteKey, string text)
        {
            if (PrependNoteRequested == null)
            {
                return false; // No listeners
            }

            NoteEventArgs e = new NoteEventArgs(interactionKey, text, DateTime.Now, Environment.UserName, noteKey, false);
            PrependNoteRequested(this, e);
            return e.Result;
        }

        public void SyncNotes(string interactionKey)
        {
            if (SyncNotesRequested != null)
            {
                // No result is read back, so the caller cannot tell whether a sync happened.
                SyncNotesRequested(this, new SyncNotesEventArgs(interactionKey));
            }
        }
        #endregion // Implementation of INotesService

        #region pulling data from interaction client delegates

        /// <summary>
        /// Runs on the host's ActivityStarted event when a GetNotes activity begins.
        /// </summary>
        private void ExecuteGetNotesLogic(ActivityEventArgs e)
        {
            // If no one can give me the notes, just call GetNotesCompleted with an empty string
            if (OnGetNotes == null)
            {
                if (GetNotesCompleted != null)
                {
                    // With no providers, subscribers still get GetNotesCompleted, carrying an
                    // empty string in place of JSON.
                    GetNotesCompleted(this, new GetNotesCompletedEventArgs(e.InteractionKey, string.Empty));
                }

                return;
            }

            GetNotesEventArgs eventArgs = new GetNotesEventArgs(e.InteractionKey);

            // Fire the event to the listening Interaction Providers and wait until they have added the notes
            ExecutionInfo executionInfo = mExecutionTracker.FireEvent(OnGetNotes, this, eventArgs);
            // Blocking until every handler finishes ensures the NotesList is complete before it is
            // serialized.
            executionInfo.WaitHandle.WaitOne();

            // Pass along the notes we set on the eventArgs to OnGetNotes delegates..
            if (GetNotesCompleted != null)
            {
                // Step 1: convert the NotesList to a json string
                string jsonString = (eventArgs.NotesList).GetJson(mServiceProvider);

                // Step 2: fire the GetNotesCompleted event and set the result to the json string
                GetNotesCompleted(this, new GetNotesCompletedEventArgs(e.InteractionKey, jsonString));
            }
        }

        /// <summary>
        /// Runs when the host starts a SaveNotes activity, reading back the values SaveNotes
        /// stored.
        /// </summary>
        private void ExecuteSaveNotesLogic(ActivityEventArgs e)
        {
            ICollection<Note> inputNotes = mInteractionHost.GetCurrentActivityValue<ICollection<Note>>(SAVE_NOTES_ACTIVITY, NOTES_PARAM);
            if (inputNotes == null)
            {
                // A missing notes value ends the activity with only a trace, and no
                // SaveNotesCompleted is raised.
                Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, string.Format("No 'notes' param for SaveNotes activity.  Cannot process.  InteractionKey: {0}", e.InteractionKey));
                return;
            }

            int transactionId = mInteractionHost.GetCurrentActivityValue<int>(SAVE_NOTES_ACTIVITY, TRANSACTION_ID_PARAM);

            List<Note> savedNotes = new List<Note>();
            List<Note> unsavedNotes = new List<Note>();

            bool errorOccurred = false;

            // With no per-note handler, every note starts out unsaved and goes on to the batch
            // step.
            if (OnSaveNote == null)
            {
                Diagnostic.TraceWarning(TraceCategory.INTERACTION_HOST, "InteractionHostService.ExecuteSaveNotes() No SaveNotes listeners.");
                unsavedNotes.AddRange(inputNotes);
            }
            else
            {
                // Check if there is a client that can save the notes.  Different APIs would save notes in different ways.  
                // We may end up with some notes saved and some not if different clients announce they can save notes.
                foreach (Note note in inputNotes)
                {
                    SaveNoteEventArgs saveNoteEventArgs = new SaveNoteEventArgs(e.InteractionKey, note, transactionId);
                    // A note with no listener for its args, or whose save set ErrorSaving, stays
                    // unsaved for the batch step. Example: three notes where one save reports
                    // ErrorSaving give two saved notes and one unsaved.
                    if (mExecutionTracker.HasListeners(OnSaveNote, saveNoteEventArgs))
                    {
                        errorOccurred = true; // We set to true to indicate that at least one client can save notes

                        ExecutionInfo info = mExecutionTracker.FireEvent(OnSaveNote, this, saveNoteEventArgs);
                        info.WaitHandle.WaitOne();

                        if (saveNoteEventArgs.ErrorSaving)
                        {
                            unsavedNotes.Add(note);
                        }
                        else
                        {
                            savedNotes.Add(note);
                        }
                    }
                    else
                    {
                        unsavedNotes.Add(note);
                    }
                }
            }

            // Give clients that can save multiple notes 
            // the chance to save all the notes at once (if they have not already been saved)
            if (OnSaveNotes != null)
            {
                // The batch holds only the notes still unsaved and may be empty. It is still
                // offered when the per-note pass saved everything.
                SaveNotesEventArgs saveNotesEventArgs = new SaveNotesEventArgs(e.InteractionKey, unsavedNotes, transactionId);
                if (mExecutionTracker.HasListeners(OnSaveNotes, saveNotesEventArgs))
                {
                    errorOccurred = true; // We set to true to indicate that at least one client can save notes

                    ExecutionInfo info = mExecutionTracker.FireEvent(OnSaveNotes, this, saveNotesEventArgs);
                    info.WaitHandle.WaitOne();

                    // One successful batch moves every remaining note to saved. In the example,
                    // the one unsaved note joins the other two and unsaved ends empty. Because the
                    // args wrap unsavedNotes, clearing it also empties saveNotesEventArgs.Notes.
                    if (!saveNotesEventArgs.ErrorSaving)
                    {
                        savedNotes.AddRange(unsavedNotes);
                        unsavedNotes.Clear();
                    }
                }
            }

            if (SaveNotesCompleted != null)
            {
                // The caller receives the same transactionId that SaveNotes returned, together
                // with the split into saved and unsaved notes.
                SaveNotesCompletedEventArgs eventArgs = new SaveNotesCompletedEventArgs(e.InteractionKey, transactionId, savedNotes, unsavedNotes, errorOccurred);
                SaveNotesCompleted(this, eventArgs);
            }
        }
        #endregion // pulling data from interaction client delegates

        #region InteractionHost EventRelay

        private void mInteractionHost_ActivityStarted(object sender, ActivityEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Activities with any other name are ignored here.
            if (e.GetActivityName() == SAVE_NOTES_ACTIVITY)
            {
                ExecuteSaveNotesLogic(e);
            }
            else if (e.GetActivityName() == GET_NOTES_ACTIVITY)
            {
                ExecuteGetNotesLogic(e);
            }
        }

        private void mInteractionHost_InteractionClosed(object sender, InteractionEventArgs e)
        {
            lock (mGetNotesRequests)
            {
                // Removing the key makes GetRequestNotesStatus report NotRequested for a closed
                // interaction. List.Remove does nothing for a key that was never added.
                mGetNotesRequests.Remove(e.Key);
            }
        }
        #endregion // InteractionHost EventRelay
    }
}
