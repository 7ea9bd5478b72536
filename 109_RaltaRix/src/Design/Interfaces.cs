/*
 * Declares design-shell contracts: a shell state change service, an undo controller, a verb
 * provider, editor document data, an exception publisher and name validation, plus their
 * delegates. IEditorDocumentData carries the most protocol. It reports dirty, loaded, loading and
 * unloading states, suspends state changes around a save and brackets the save itself.
 * IDesignerUndo pairs DisableUndo with EnableUndo.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.ComponentModel.Design;

#endregion

namespace RaltaRix.Design
{
    #region IDesignerShellStateChangeService

    /// <summary>
    /// Read-only State, plus a StateChange event whose handler receives a StateChangeEventArg.
    /// </summary>
    public interface IDesignerShellStateChangeService
    {
        event StateChangeEventHandler StateChange;
        DesignerShellState State { get; }
    }

    #endregion

    /// <summary>
    /// This interface serves the same purpose as IDesignerUndo, but it provides
    /// a somewhat more user-friendly interface for querying if undo operations
    /// are supported in the designer, and for enabling and disabling them.
    /// </summary>
    public interface IDesignerUndo
    {
        /// <summary>
        /// This event is raised before an undo takes place.  Listeneres may subscribe
        /// to this event to adjust their state accordingly.  Note that undo can be
        /// disabled, so this event may not always fire when the user uses the undo
        /// keyboard shortcut.
        /// </summary>
        event EventHandler Undoing;

        /// <summary>
        /// This event is raised after an undo takes place.  Listeneres may subscribe
        /// to this event to adjust their state accordingly.  Note that undo can be
        /// disabled, so this event may not always fire when the user uses the undo
        /// keyboard shortcut.
        /// </summary>
        event EventHandler Undone;

        /// <summary>
        /// Checks to see if this editor supports the undo command.
        /// </summary>
        /// <returns>True if the editor supports undo, false otherwise.</returns>
        bool SupportsUndo();

        /// <summary>
        /// Called to enable undo operations in the editor.
        /// </summary>
        void EnableUndo();

        /// <summary>
        /// Called to disable undo operations in the editor.  You must call
        /// EnableUndo to turn undo support back on.
        /// </summary>
        void DisableUndo();

        void RestoreUndo();
    }

    #region IDesignerVerbProvider

    public interface IDesignerVerbProvider
    {
        /// <summary>
        /// Verbs is an array, so callers get whatever array the implementer holds or builds.
        /// SupportsCommand takes the same unsigned id type as IRootDesignerCommands.
        /// </summary>
        DesignerVerb[] Verbs { get; }
        bool SupportsCommand(uint commandId);
    }

    #endregion

    #region IEditorDocumentData

    /// <summary>
    /// Objects that contain document data must implement this interface.
    /// </summary>
    public interface IEditorDocumentData
    {
        /// <summary>
        /// Set or sets a flag indicating if the data hosted within this object is dirty.
        /// </summary>
        bool IsDirty
        { get; set; }
        /// <summary>
        /// IsLoaded and Loading are read-only, while Unloading below is settable, so code outside
        /// the document can mark it as unloading.
        /// </summary>
        bool IsLoaded
        { get; }
        bool Loading
        { get; }
        bool Unloading
        { get; set; }
        /// <summary>
        /// The entire document path if this document is on active storage.  If not on
        /// active storage, then this property must return a string of zero length.
        /// </summary>
        string FileName
        { get; }
        /// <summary>
        /// Called before a document is saved.  This should stop the repeated generation
        /// of various document changed events.
        /// </summary>
        void SuspendStateChanges();
        /// <summary>
        /// Called after a document is saved.
        /// </summary>
        void ResumeStateChanges();
        /// <summary>
        /// Returns true if the document is writeable, false if it is read-only.
        /// </summary>
        /// <returns></returns>
        bool CanEdit();
        /// <summary>
        /// Returns true if the document can be saved.  This method should be implemented
        /// based on what is saving the document.  For example, a code generator may not
        /// implement a routine to save the document, and hence should return false.
        /// </summary>
        /// <returns></returns>
        bool CanSave();
        /// <summary>
        /// One method both locks and unlocks the document, depending on the flag it receives.
        /// </summary>
        void MakeReadOnly(bool readOnly);
        /// <summary>
        /// BeginSave and EndSave are declared as a pair. Putting EndSave in a finally block keeps a
        /// failed save from leaving the pair unbalanced.
        /// </summary>
        void BeginSave();
        void EndSave();
    }

    #endregion

    #region IExceptionPublisher

    public interface IExceptionPublisher
    {
        /// <summary>
        /// The only member is an event whose handler type is ExceptionThrownHandler.
        /// </summary>
        event ExceptionThrownHandler ExceptionThrown;
    }

    #endregion

    #region INameValidationService

    public interface INameValidationService
    {
        /// <summary>
        /// The IsValidName overloads drop first the service provider and then the container, so
        /// each one checks the name with less context.
        /// </summary>
        bool IsValidName(IServiceProvider serviceProvider, IContainer container, string name);
        bool IsValidName(IContainer container, string name);
        bool IsValidName(string name);
        void ValidateName(IContainer container, string name);
        /// <summary>
        /// ValidateName returns nothing. This overload adds a ValidateNameHandler callback that
        /// receives a ValidateNameEventArgs.
        /// </summary>
        void ValidateName(IContainer container, string name, ValidateNameHandler callback);
    }

    #endregion

    #region Delegates

    public delegate void StateChangeEventHandler(object sender, StateChangeEventArg e);
    public delegate void ValidateNameHandler(object sender, ValidateNameEventArgs e);

    #endregion
}
