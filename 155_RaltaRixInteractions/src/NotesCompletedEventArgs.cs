using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Event data of a finished SaveNotes activity: the notes saved and the notes left unsaved.
    /// </summary>
    public class SaveNotesCompletedEventArgs : InteractionEventArgs
    {
        public int TransactionId { get; private set; }
        public ReadOnlyCollection<Note> SavedNotes { get; private set; }
        public ReadOnlyCollection<Note> UnsavedNotes { get; private set; }
        public bool ErrorOccurred { get; private set; }

        public SaveNotesCompletedEventArgs(object interactionKey, int transactionId, IList<Note> savedNotes, IList<Note> unsavedNotes, bool errorOccurred)
            : base(interactionKey)
        {
            TransactionId = transactionId;
            SavedNotes = new ReadOnlyCollection<Note>(savedNotes);
            UnsavedNotes = new ReadOnlyCollection<Note>(unsavedNotes);
            ErrorOccurred = errorOccurred;
        }
    }

    /// <summary>
    /// Event data of a finished GetNotes activity: the notes of the interaction as a json string.
    /// </summary>
    public class GetNotesCompletedEventArgs : InteractionEventArgs
    {
        public string Result { get; private set; }

        public GetNotesCompletedEventArgs(object interactionKey, string result)
            : base(interactionKey)
        {
            Result = result;
        }
    }
}
