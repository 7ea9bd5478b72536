using System;
using System.Collections.Generic;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Implements the notes controller methods.
    /// </summary>
    public interface INotesController
    {
        /// <summary>
        /// Event that occurs when a note is saved.
        /// </summary>
        event EventHandler<SaveNoteEventArgs> OnSaveNote;

        /// <summary>
        /// Event that occurs to save a list of notes.
        /// </summary>
        event EventHandler<SaveNotesEventArgs> OnSaveNotes;

        /// <summary>
        /// Event that occurs to retrieve a list of notes.
        /// </summary>
        event EventHandler<GetNotesEventArgs> OnGetNotes;

        /// <summary>
        /// Adds a new note to the interaction.
        /// </summary>
        /// <param name="interactionKey">The interaction key to which to add the note.</param>
        /// <param name="text">The note to add.</param>
        void AddNote(string interactionKey, string text);

        /// <summary>
        /// Adds a new note to the interaction.
        /// </summary>
        /// <param name="interactionKey">The interaction key to which to add the note.</param>
        /// <param name="text">The note to add.</param>
        /// <param name="readOnly">If true, this note is read only; otherwise, false.</param>
        void AddNote(string interactionKey, string text, bool readOnly);

        /// <summary>
        /// Adds a new note to the interaction.
        /// </summary>
        /// <param name="interactionKey">The interaction key to which to add the note.</param>
        /// <param name="text">The note to add.</param>
        /// <param name="readOnly">If true, this note is read only; otherwise, false.</param>
        /// <param name="noteKey">A unique note key that can be used to reference this note.</param>
        void AddNote(string interactionKey, string text, bool readOnly, out string noteKey);

        /// <summary>
        /// Returns the number of notes that have not been deleted.
        /// </summary>
        /// <param name="interactionKey">The interaction key for which to retrieve the notes.</param>
        /// <returns>The number of notes.</returns>
        int GetActiveNotesCount(string interactionKey);

        /// <summary>
        /// Returns the notes that have not been deleted.
        /// </summary>
        /// <param name="interactionKey">The interaction key for which to retrieve the notes.</param>
        /// <returns>A list of notes.</returns>
        List<Note> GetActiveNotes(string interactionKey);

        /// <summary>
        /// Determines whether a note exists.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the note.</param>
        /// <param name="noteKey">The note key.</param>
        /// <returns>True if the note exists; otherwise, false.</returns>
        bool NoteExists(string interactionKey, string noteKey);

        /// <summary>
        /// Gets a note by  note key.
        /// </summary>
        /// <param name="interactionKey">The note link key.</param>
        /// <param name="noteKey">The note key.</param>
        /// <param name="note">The specified note that was retrieved.</param>
        /// <returns>True if the note exists; otherwise, false.</returns>
        bool GetNote(string interactionKey, string noteKey, out Note note);

        /// <summary>
        /// Sets a note to read only.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the note.</param>
        /// <param name="noteKey">The note key.</param>
        /// <param name="readOnly">If true, the note is read only; otherwise, the note is editable.</param>
        /// <returns>True if the note exists; otherwise, false.</returns>
        bool SetNoteReadOnly(string interactionKey, string noteKey, bool readOnly);

        /// <summary>
        /// Deletes a note; notes are not removed but are marked as deleted.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the note.</param>
        /// <param name="noteKey">The note key.</param>
        /// <returns>True if the note exists; otherwise, false.</returns>
        bool DeleteNote(string interactionKey, string noteKey);

        /// <summary>
        /// Replaces the specified note with the specified text.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the note.</param>
        /// <param name="noteKey">The note key.</param>
        /// <param name="text">The text to replace.</param>
        /// <returns>True if the note exists; otherwise, false.</returns>
        bool ReplaceNote(string interactionKey, string noteKey, string text);

        /// <summary>
        /// Appends the specified note with the specified text.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the note.</param>
        /// <param name="noteKey">The note key.</param>
        /// <param name="text">The text to replace.</param>
        /// <returns>True if the note exists; otherwise, false.</returns>
        bool AppendNote(string interactionKey, string noteKey, string text);

        /// <summary>
        /// Prepends the specified note with the specified text.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the note.</param>
        /// <param name="noteKey">The note key.</param>
        /// <param name="text">The text to replace.</param>
        /// <returns>True if the note exists; otherwise, false.</returns>
        bool PrependNote(string interactionKey, string noteKey, string text);

        /// <summary>
        /// Sync notes.
        /// </summary>
        /// <param name="interactionKey">The interaction key that contains the notes to sync.</param>
        void SyncNotes(string interactionKey);
    }
}
