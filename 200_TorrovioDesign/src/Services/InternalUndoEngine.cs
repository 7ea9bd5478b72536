/*
 * Extends the designer UndoEngine with its own undo and redo stacks. AddUndoUnit pushes each
 * recorded unit onto the undo stack and empties redo, Undo and Redo move one unit between the
 * stacks, and IgnoreNext drops the next recorded unit. Recording starts disabled, and after
 * Dispose both stacks are null, so every member does nothing.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Torrovio.Design.Services
{
    [ExcludeFromCodeCoverage]
    internal class InternalUndoEngine : UndoEngine
    {
        private readonly ILogger mLogger;

        /// <summary>
        /// One-shot flag: after IgnoreNext, exactly the next unit is dropped, so IgnoreNext
        /// followed by two edits leaves only the second on the undo stack.
        /// </summary>
        private bool mIgnoreNext;
        private Stack<UndoUnit> mRedoStack = new Stack<UndoUnit>();
        private Stack<UndoUnit> mUndoStack = new Stack<UndoUnit>();

        public InternalUndoEngine(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            mLogger = serviceProvider.GetService<ILogger>(true);
            // Recording stays off until a caller sets Enabled to true.
            Enabled = false;
        }

        public void Dispose()
        {
            Enabled = false;

            if (mRedoStack != null)
            {
                mRedoStack.Clear();
                mRedoStack = null;
            }

            if (mUndoStack != null)
            {
                mUndoStack.Clear();
                mUndoStack = null;
            }

            base.Dispose();
        }

        public bool CanRedo =>  mRedoStack != null && mRedoStack.Any();

        public bool CanUndo => mUndoStack != null && mUndoStack.Any();

        public void Redo()
        {
            if (!CanRedo)
            {
                return;
            }

            try
            {
                var unit = mRedoStack.Pop();
                // UndoUnit.Undo toggles between undoing and redoing, so calling it on a unit
                // popped from redo reapplies it.
                unit.Undo();
                mUndoStack.Push(unit);
            }
            catch (Exception e)
            {
                // A unit whose action throws is logged and not pushed back, so it leaves both
                // stacks.
                mLogger.LogError<UndoEngineService>(StudioLoggerConsts.STUDIO,e, "Error encountered while performing redo action.");
            }
        }

        public void Undo()
        {
            if (!CanUndo)
            {
                return;
            }

            try
            {
                var unit = mUndoStack.Pop();
                unit.Undo();
                mRedoStack.Push(unit);
            }
            catch (Exception e)
            {
                mLogger.LogError<UndoEngineService>(StudioLoggerConsts.STUDIO, e, "Error encountered while performing undo action.");
            }
        }

        public void IgnoreNext()
        {
            mIgnoreNext = true;
        }

        protected override void AddUndoUnit(UndoUnit unit)
        {
            if (mIgnoreNext)
            {
                mIgnoreNext = false;
                return;
            }

            // The null-conditional calls ignore units that arrive after Dispose, and any new edit
            // clears redo history because the redone units would no longer follow it.
            mUndoStack?.Push(unit);
            mRedoStack?.Clear();
        }
    }
}
