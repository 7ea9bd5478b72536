/*
 * Keeps the last text read from an emulator screen and the fields found on it, and decides whether
 * the screen has changed. DidScreenTextChange waits until input is allowed and the screen has
 * settled, reads the text with GetScreenText, and compares it with the stored text. When more than
 * two characters differ it rebuilds the field list through QueryFields, which walks the screen
 * with FindNextField. Three ManualResetEvents let other threads wait for a refresh, for a text
 * change to finish, and for the first screen. Reading the screen, finding fields and moving the
 * cursor throw NotSupportedException here, so a subclass must override them.
 */
using System;
using System.Threading;
using RaltaRix.Automation.Attributes;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.Utilities;
using System.Text;
using RaltaRix.Diagnostics;


namespace RaltaRix.Adapters.Text.NativeClasses
{
    /// <summary>
    /// A class to encapsulate information about screen that the session object is connected to
    /// </summary>
    public class NativeScreen
    {
        protected NativeSession mSession;
        protected FieldCollection mFields;
        /// <summary>
        /// Null until DidScreenTextChange first stores a reading.
        /// </summary>
        protected string mText;
        /// <summary>
        /// Starts unsignaled; only the WaitForRefresh methods reset, set and wait on it.
        /// </summary>
        protected ManualResetEvent mRefreshEvent;
        /// <summary>
        /// Created signaled, so a WaitForTextChangeComplete made before any reset returns at once.
        /// </summary>
        protected ManualResetEvent mTextChangeComplete;
        /// <summary>
        /// Only ever set in this class, never reset, so once released it stays released.
        /// </summary>
        protected ManualResetEvent mFirstScreenReady;
        /// <summary>
        /// Nothing in this class changes it from true.
        /// </summary>
        protected bool mDoRuntimeFieldValidation = true;

        public NativeScreen(NativeSession session)
        {
            this.mSession = session;
            this.mRefreshEvent = new ManualResetEvent(false);	
            this.mTextChangeComplete = new ManualResetEvent(true);	
            this.mFirstScreenReady = new ManualResetEvent(false);
        }// ctor
        
        public string Text
		{
			get
			{
                return this.mText;
			}
		}

        public FieldCollection Fields 
        { 
            get 
            {
                // Lazily creates an empty collection; DidScreenTextChange later replaces it with a
                // queried one.
                if (this.mFields == null)
                    this.mFields = new FieldCollection();                

                return this.mFields; 
            } 
        }

	    public NativeSession Session 
	    { 
		    get 
		    {
			    return mSession;
		    } 
	    }// property Session


        public bool DoRuntimeFieldValidation
        {
            get
            {
                return mDoRuntimeFieldValidation;
            }
        }// property DoRuntimeFieldValidation


        /// <summary>
        /// Null on either side or unequal lengths count as different. Otherwise mismatches are
        /// counted and it returns as soon as they exceed differencesAllowed, e.g. "ABCD" against
        /// "ABXY" with 2 allowed gives 2 misses and false, while "AXYZ" gives 3 and true.
        /// </summary>
        protected static bool AreScreensDifferent(string screen1, string screen2, int differencesAllowed)
        {
            //no screen on one side or the other or the screen 
            //lengths are different
            if (screen1 == null || screen2 == null)
                return true;
            else
                if (screen1.Length != screen2.Length)
                    return true;

            int miss = 0;
            // comparing each characters
            for (int h = 0; h < screen1.Length; h++)
            {
                if (screen1[h] != screen2[h])
                {
                    miss++;
                    if (miss > differencesAllowed)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the text read now differs in any way from the stored text, and stores
        /// the new text.
        /// </summary>
        public virtual bool DidScreenTextChange()
        {
            Diagnostic.TraceVerbose(TraceCategory.TEXT, mSession.Adapter, null,
                "DidScreenTextChange: Waiting for screen to settle before reading text...");

            bool changed = false;
            // Holds a deadline in DateTime ticks, despite its name; zero means no deadline is set
            // yet.
            long currentMilliseconds = 0;

            string newScreen = string.Empty;

            //wait until the keyboard it unlocked
            //read the screen (slow!)
            int maxAttemptsBeforeGiveUp = 20;	
            while (true)
            {
                if (WaitForInputAllowed(false))
                {                    
                    // Resetting here means only consecutive busy passes count toward giving up.
                    maxAttemptsBeforeGiveUp = 20;
                    
                    if (this.mSession.DelayBeforeScreenCopy > 0)
                    {
                        // 
                        // More advanced logic to wait a certain amount of time for unlock. Keep resetting the
                        // timeout in cases where the screen continues to unlock.
                        //
                        if (currentMilliseconds == 0)
                        {
                            // The deadline is fixed on the first allowed pass, e.g. a delay of 300
                            // gives now plus 300 ms, checked every 100 ms.
                            DateTime futureTime = DateTime.Now;
                            futureTime = futureTime.AddMilliseconds(this.mSession.DelayBeforeScreenCopy);
                            currentMilliseconds = futureTime.Ticks;
                        }

                        DateTime now = DateTime.Now;
                        if (now.Ticks > currentMilliseconds)
                            break;
                        else
                            Thread.Sleep(this.mSession.DelayBeforeScreenCopy / 3);
                    }
                    else
                        break;
                }// if waiting for the keyboard to unlock	
                else
                {
                    // The test happens before the decrement, so the loop gives up on the 21st busy
                    // pass in a row, after about four seconds of 200 ms sleeps, and then reads the
                    // screen anyway.
                    if (maxAttemptsBeforeGiveUp-- <= 0)
                        break;

                    Thread.Sleep(200);
                    // Clearing the deadline makes the whole delay start again once input is
                    // allowed, so the screen must stay unlocked for the full delay.
                    currentMilliseconds = 0;
                }
            }// while

            Diagnostic.TraceVerbose(TraceCategory.TEXT, mSession.Adapter, null,
                "DidScreenTextChange: Screen settled.  Reading screen text");
            // Reached whether the wait ended by settling or by giving up.
            newScreen = GetScreenText();            

            Diagnostic.TraceInfo(TraceCategory.TEXT, mSession.Adapter, null,
                "DidScreenTextChange:  Comparing new screen text to previous screen text");

            Diagnostic.TraceVerbose(TraceCategory.TEXT_SCREENS, mSession.Adapter, null,
                string.Format("\n{0}\n\n{1}", FormatScreenText(mText, " Previous screen "),
                FormatScreenText(newScreen, " New screen ")));

            // Exact comparison; on the first call mText is null, so any reading counts as a change
            // and AreScreensDifferent returns true.
            if (newScreen != this.mText)
            {
                //capture and set flag
                //means we need to FIRE SCREEN EVENTS later on

                bool requeryFields = AreScreensDifferent(mText, newScreen, 2);

                this.mText = newScreen;

                //we need to requery the fields because the screen 
                //has actually changed
                if (this.mFields == null || requeryFields)
                    this.mFields = this.QueryFields();

                changed = true;

                if (requeryFields)
                    Diagnostic.TraceInfo(TraceCategory.TEXT, mSession.Adapter, null,
                        "DidScreenTextChange: Screen has changed by more than 2 characters.  Field requery will take place if designing");
                else
                    Diagnostic.TraceInfo(TraceCategory.TEXT, mSession.Adapter, null,
                        "DidScreenTextChange: Screen has changed by only 2 or fewer characters.  Field query not required");
            }
            else
                Diagnostic.TraceInfo(TraceCategory.TEXT, mSession.Adapter, null,
                    "DidScreenTextChange: Screen has not changed");
            
            return (changed);
        }

        /// <summary>
        /// Lays the text out as a grid of Session.Rows by Session.Columns, with optional star
        /// banners, for tracing.
        /// </summary>
        public string FormatScreenText(string text, string heading)
        {
            StringBuilder bld = new StringBuilder();

            if (heading != null)
            {
                // With 80 columns and " Previous screen " (17 characters), start is 31, giving a
                // 79-character banner.
                int start = (this.Session.Columns - heading.Length)/2;
                bld.Append('*',start);
                bld.Append(heading);
                bld.Append('*',start);
                bld.AppendLine();
            }
            

            if (text != null && text.Length > 0)
            {
                int count = 0;

                for (int row = 0; row < this.Session.Rows; row++)
                {
                    // Ends once the text runs out before the last row.
                    if (count >= text.Length)
                        break;

                    for (int col = 0; col < this.Session.Columns; col++)
                    {
                        // Index is row-major: row 2, column 5 on an 80-column screen reads index
                        // 165.
                        count = (row * this.Session.Columns) + col;
                        if (count >= text.Length)
                            break;

						// Newline characters are dropped so they do not break the grid; text
						// beyond Rows times Columns is never printed.
						if (text[count] != '\n')
							bld.Append(text[count]);
                    }
                    bld.AppendLine();
                }
            }

            if (heading != null)
            {
                // With 80 columns the " End " banner gets 37 stars on each side.
                int start = (this.Session.Columns - " End ".Length)/2;
                bld.Append('*',start);
                bld.Append(" End ");
                bld.Append('*',start);
                bld.AppendLine();
            }

            return bld.ToString();
        }

        /// <summary>
        /// Returns an empty collection unless the session supports fields and is in design mode, so
        /// outside design mode DidScreenTextChange stores an empty list.
        /// </summary>
        public virtual FieldCollection QueryFields()
        {
            FieldCollection fieldCollection = new FieldCollection();

            if (!this.Session.SupportsFields)
            {
                return fieldCollection;
            }

            if (!this.Session.Designing)
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, mSession.Adapter, null,
                    "QueryFields: Fields query skipped because the adapter is not in design mode");
                return fieldCollection;
            }

            // Positions start at 1 and are scanned up to Session.Length.
            int pos = 1;
            int nextPos = pos;

            NativeField lastField = null;
            while (pos > 0)
            {

                // Remembers the position before FindNextField moves it, so a zero-length result
                // can retry one character further on.
                nextPos = pos;

                if (pos > this.mSession.Length)
                    break;

                // Find the next field, starting where we left off last
                NativeField entry = FindNextField(ref pos);

                if (entry == null)
                {
                    Diagnostic.TraceVerbose(TraceCategory.TEXT, mSession.Adapter, null,
                        "QueryFields: FindNextField returned null.  Field query is complete");
                    break;
                }

                if (entry.Length > 0)
                {
                    // A field already collected at this position means the search has come back to
                    // the start, so the scan stops.
                    if (!fieldCollection.ContainsFieldAtPosition(entry.Position))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.TEXT, mSession.Adapter, null,
                            string.Format("QueryFields: Adding a field at position {0}, length {1}", entry.Position, entry.Length));
                        fieldCollection.AddField(entry);
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(TraceCategory.TEXT, mSession.Adapter, null,
                            "QueryFields: End of screen reached.  Field query is complete");                        
                        break;
                    }
                }
                else
                    if (nextPos < this.mSession.Length)
                    {
                        // reset this in case it is the last field on the screen
                        nextPos++;
                        // Steps one past the old start so the next FindNextField cannot return the
                        // same zero-length entry again.
                        pos = nextPos;
                        continue;
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(TraceCategory.TEXT, mSession.Adapter, null,
                            "QueryFields: End of screen reached.  Field query is complete");
                        break;
                    }
            }
            
            return fieldCollection;
        }

        public virtual void WaitForRefreshReset()
        {
            mRefreshEvent.Reset();
        }
        public virtual void WaitForRefreshSet()
        {
            mRefreshEvent.Set();
        }

        /// <summary>
        /// Returns true if the event is signaled within timeout milliseconds and false on timeout;
        /// it stays signaled until WaitForRefreshReset.
        /// </summary>
        public virtual bool WaitForRefresh(int timeout)
        {
            return mRefreshEvent.WaitOne(timeout, false);
        }


        public virtual void WaitForTextChangeCompleteReset()
        {
            mTextChangeComplete.Reset();
        }
        public virtual void WaitForTextChangeCompleteSet()
        {
            mTextChangeComplete.Set();
            // Ending any text change also releases WaitForFirstScreenReady, permanently.
            mFirstScreenReady.Set();
        }
        public virtual bool WaitForTextChangeComplete(int milliseconds)
        {
            // True if no text change is in progress, or one finishes within the given
            // milliseconds.
            return mTextChangeComplete.WaitOne(milliseconds);
        }

        public virtual bool WaitForFirstScreenReady(int milliseconds)
        {
            return mFirstScreenReady.WaitOne(milliseconds);
        }



        //***** these functions are emulator dependent and must be overridden in subclasses... ***

        public virtual string GetScreenText()
        {
            // The base class cannot read a screen; DidScreenTextChange depends on an override.
            throw new NotSupportedException();
        }


        /// <summary>
        /// QueryFields treats null as the end of the fields and reads the updated startingPosition
        /// to continue from there.
        /// </summary>
        public virtual NativeField FindNextField(ref int startingPosition)
        {
            throw new NotSupportedException();
        }

        public virtual void SetCursorPosition(int position)
        {
            throw new NotSupportedException();
        }

        public virtual void CopyTextToScreen(int position, string text)
        {
            throw new NotSupportedException();
        }
        
        public virtual int GetCursorPosition()
        {
            throw new NotSupportedException();
        }


        public virtual bool WaitForInputAllowed(bool throwExceptionIfBusy)
        {
            // Always true here, so DidScreenTextChange never sees a busy screen unless a subclass
            // overrides this.
            return true;
        }


        public virtual string TranslateText(string text)
        {
            // Returns the text unchanged; subclasses may map it.
            return text;
        }
    }// class NativeScreen


}
