/*
 * Declares a notes service that fetches and saves notes per interaction key and announces each
 * note edit as a request event. RequestNotes starts a retrieval whose progress
 * GetRequestNotesStatus reports through NotesStatus, from NotRequested to InProgress to
 * RetrievalComplete, and GetNotesCompleted is the event tied to its end. SaveNotes returns 1 on
 * success and 0 otherwise, with SaveNotesCompleted as its event. The add, read-only, delete,
 * replace, append and prepend events share NoteEventArgs, so one handler shape can serve all of
 * them.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Represents the notes service
    /// </summary>
    public interface INotesService
    {
        /// <summary>
        /// An event that occurs when the notes are saved.
        /// </summary>
        event EventHandler<SaveNotesCompletedEventArgs> SaveNotesCompleted;

        /// <summary>
        /// An event that occurs when the notes get retrieved.
        /// </summary>
        event EventHandler<GetNotesCompletedEventArgs> GetNotesCompleted;

        /// <summary>
        /// Add a note requested event.
        /// </summary>
        event EventHandler<NoteEventArgs> AddNoteRequested;

        /// <summary>
        /// Returns a list of active notes.
        /// </summary>
        event EventHandler<GetActiveNotesEventArgs> GetActiveNotesRequested;

        /// <summary>
        /// Sets a note to read only requested event.
        /// </summary>
        event EventHandler<NoteEventArgs> SetNoteReadOnlyRequested;

        /// <summary>
        /// Deletes a note requested event.
        /// </summary>
        event EventHandler<NoteEventArgs> DeleteNoteRequested;

        /// <summary>
        /// A notes replace requested event.
        /// </summary>
        event EventHandler<NoteEventArgs> ReplaceNoteRequested;

        /// <summary>
        /// A notes append requested event.
        /// </summary>
        event EventHandler<NoteEventArgs> AppendNoteRequested;

        /// <summary>
        /// A notes prepend requested event.
        /// </summary>
        event EventHandler<NoteEventArgs> PrependNoteRequested;
        /// <summary>
        /// Raised to ask that the notes of an interaction be synced; unlike the edit events, it
        /// carries its own SyncNotesEventArgs rather than NoteEventArgs.
        /// </summary>
        event EventHandler<SyncNotesEventArgs> SyncNotesRequested;

        /// <summary>
        /// Retrieves the status of the request notes.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the notes to retrieve.</param>
        /// <returns>The status.</returns>
        NotesStatus GetRequestNotesStatus(string interactionKey);

        /// <summary>
        /// Requests the notes.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the notes to retrieve.</param>
        void RequestNotes(string interactionKey);

        /// <summary>
        /// Saves the list of notes.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contained the notes that was saved.</param>
        /// <param name="notes">The list of notes to save.</param>
        /// <returns>1 if successful; otherwise, 0.</returns>
        int SaveNotes(string interactionKey, ICollection<Note> notes);
    }
}
