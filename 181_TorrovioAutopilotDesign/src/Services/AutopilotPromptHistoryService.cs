/*
 * Keeps a per-instance history of submitted prompts and walks it for up/down navigation in a text
 * box while preserving what the user was typing. mHistory holds the entries and mCursorIndex
 * points into it; index Count stands for the draft kept in mDraftBuffer, and Count + 1 for a blank
 * line past the draft. GetPrevious and GetNext receive the box's current text, so edits made while
 * browsing become the new draft. Add, ResetToLast and Clear end navigation and put the cursor back
 * on the draft slot.
 */
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.Services;

[Service(typeof(IAutopilotPromptHistoryService), ServiceType.Instance, SupportedContainers.Studio)]
public class AutopilotPromptHistoryService : IAutopilotPromptHistoryService
{
    /// <summary>
    /// Ranges from 0 to mHistory.Count + 1 while navigating and equals mHistory.Count whenever
    /// navigation is not active.
    /// </summary>
    private int mCursorIndex;
    private string? mDraftBuffer;
    private bool mIsNavigatingHistory;
    private readonly List<string> mHistory = new();

    public void Add(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return;
        }

        // Only an entry equal (ordinal) to the most recent one is skipped; older duplicates are
        // kept, and blank input never enters the history.
        if (mHistory.Count > 0)
        {
            var lastValue = mHistory[^1];
            if (string.Equals(lastValue, input, StringComparison.Ordinal))
            {
                return;
            }
        }

        mHistory.Add(input);
        mCursorIndex = mHistory.Count;
        // Adding also ends any navigation in progress and drops the draft.
        Reset();
    }

    public string GetPrevious(string currentInput)
    {
        if (!mIsNavigatingHistory)
        {
            if (mHistory.Count == 0)
            {
                return currentInput;
            }

            // On the first press the typed text becomes the draft and the decrement below shows
            // the newest entry; with history [a, b] and "c" typed, b is returned and c is kept.
            mDraftBuffer = currentInput;
            mIsNavigatingHistory = true;
        }
        else if (mCursorIndex > mHistory.Count)
        {
            // Past the draft, typed text replaces the draft and the cursor moves to the draft
            // slot, so the decrement shows the newest entry; blank input instead steps back onto
            // the draft.
            if (!string.IsNullOrWhiteSpace(currentInput))
            {
                mDraftBuffer = currentInput;
                mCursorIndex = mHistory.Count;
            }
        }
        else if (mCursorIndex == mHistory.Count)
        {
            if (!string.IsNullOrWhiteSpace(currentInput))
            {
                mDraftBuffer = currentInput;
            }

            // If currentInput is empty:
            // Stay/go back to the draft (Cursor should already be pointing here)
        }
        else // mCursorIndex < mHistory.Count
        {
            // If currentInput is not empty:
            // Check if it's the same as the last thing we returned (mHistory[mCursorIndex]).
            // If the user modified the text in textbox () this "save" it as a new draft.
            if (!string.IsNullOrWhiteSpace(currentInput) && !string.Equals(currentInput, mHistory[mCursorIndex], StringComparison.Ordinal))
            {
                mDraftBuffer = currentInput;
                // Reset cursor to length so we don't accidentally skip the new draft
                mCursorIndex = mHistory.Count;
                // Note: intentional fall-through to standard decrement logic below
            }
        }

        // At index 0 the cursor stays put, so repeated presses keep returning the oldest entry.
        if (mCursorIndex > 0)
        {
            mCursorIndex--;
        }

        if (mCursorIndex == mHistory.Count)
        {
            // Reached only when the cursor lands on the draft slot, which happens when the history
            // is empty but navigation has started.
            return mDraftBuffer ?? string.Empty;
        }

        return mHistory[mCursorIndex];
    }

    public string GetNext(string currentInput)
    {
        if (!mIsNavigatingHistory)
        {
            if (string.IsNullOrWhiteSpace(currentInput))
            {
                return currentInput;
            }

            mDraftBuffer = currentInput;
            mIsNavigatingHistory = true;
            // Pressing down on a typed line saves it as the draft and moves past it, clearing the
            // box; GetPrevious then brings the draft back. Blank input is returned unchanged
            // without starting navigation.
            mCursorIndex++;
            return string.Empty; // Move past the dummy draft index
        }

        // Case A: Currently traversing history
        if (mCursorIndex < mHistory.Count)
        {
            // If UI input differs from our history cursor, user is typing -> save draft.
            if (!string.IsNullOrWhiteSpace(currentInput) && !string.Equals(currentInput, mHistory[mCursorIndex], StringComparison.Ordinal))
            {
                // Because the cursor now equals Count, the Case B block below runs and moves past
                // the non-blank draft, returning blank.
                mDraftBuffer = currentInput;
                mCursorIndex = mHistory.Count; // Jump to the end
                                               // Fall-through to show the draft (as if pressed Down at the bottom)
            }
            else
            {
                // Input matches history, safe to move forward
                mCursorIndex++;

                // If we just hit the draft/dummy index, return the draft buffer
                if (mCursorIndex == mHistory.Count)
                {
                    return mDraftBuffer ?? string.Empty;
                }
                return mHistory[mCursorIndex];
            }
        }

        // Case B: Currently at Draft Index / End of History
        if (mCursorIndex == mHistory.Count)
        {
            // allow up/down arrows to navigate draft buffer
            if (!string.IsNullOrWhiteSpace(currentInput))
            {
                mDraftBuffer = currentInput;
            }

            // A blank draft keeps the cursor on the draft slot, so the next GetPrevious shows the
            // newest entry.
            if (!string.IsNullOrWhiteSpace(mDraftBuffer))
            {
                mCursorIndex++; // Move past the dummy draft index
            }

            return string.Empty;
        }

        // Case C: We have scrolled past the draft
        {
            // The cursor stays at Count + 1; only the draft text is refreshed.
            if (!string.IsNullOrWhiteSpace(currentInput))
            {
                mDraftBuffer = currentInput;
            }
            return string.Empty;
        }
    }

    public void ResetToLast()
    {
        // The history stays intact; only the cursor and the draft are reset.
        mCursorIndex = mHistory.Count;
        Reset();
    }

    public void Clear()
    {
        mHistory.Clear();
        mCursorIndex = mHistory.Count;
        Reset();
    }

    private void Reset()
    {
        mIsNavigatingHistory = false;
        mDraftBuffer = null;
    }
}
