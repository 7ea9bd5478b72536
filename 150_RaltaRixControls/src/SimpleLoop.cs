/*
 * Steps a counter one call at a time for a caller that drives the loop itself, raising Iterate for
 * each step and Complete when the end test holds. Each Loop call first tests the current value
 * against End using the chosen Expression. When that test is true, the counter returns to Start
 * and Complete fires. Otherwise Increment is added and Iterate fires. The expression names the
 * condition that ends the loop, not the condition that keeps it running. For example, LessThan
 * with Start 0 and End 5 completes on the very first call.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Controls
{
	/// <summary>
	/// A simple component for evaluating a loop condition when iterating collections, etc. 
	/// </summary>
    [ToolboxItem(false)]
	public class SimpleLoop:Component
	{
		#region Nested Types
		/// <summary>
		/// Represents the expression used to evaluate a finished loop
		/// </summary>
		public enum ExpressionTypes:int {
			/// <summary>
			/// The current value is greater than.
			/// </summary>
			GreaterThan=1,
			/// <summary>
			/// The current value is greater than or equal to.
			/// </summary>
			GreaterThanEqual=2,
			/// <summary>
			/// The current value is less than.
			/// </summary>
			LessThan=3,
			/// <summary>
			/// The current value is less than or equal to.
			/// </summary>
			LessThanEqual=4,
			/// <summary>
			/// Both states are the same.
			/// </summary>
			Equal=5,
			/// <summary>
			/// The current value and the target state are not the same.
			/// </summary>
			NotEqual=6
		}//ExpressionTypes -
		#endregion
		#region Events
		/// <summary>
		/// Iterate fires after each step and Complete after the counter resets. Both run
		/// synchronously on the thread that called Loop.
		/// </summary>
		public event EventHandler Iterate, Complete;
		#endregion
		#region Data Members
		private int mCurrent;
		private int mStart;
		private int mEnd;
		/// <summary>
		/// Defaults to a step of 1 and the Equal test, so only Start and End need to be set for a
		/// simple count upward.
		/// </summary>
		private int mIncrement = 1;
		private ExpressionTypes mExpression= ExpressionTypes.Equal;
		#endregion
		#region Constructors

		#endregion
		#region Properties
		/// <summary>
		/// Gets or sets the starting value.
		/// </summary>
		/// <value>The start.</value>
		public int Start
		{
			get{return mStart;}
			// Setting Start also moves the current value, so assigning it restarts the loop.
			// Changing End, Increment or Expression never resets the counter.
			set{mCurrent = value;mStart = value;}
		}
		/// <summary>
		/// Gets or sets the ending value.
		/// </summary>
		/// <value>The end.</value>
		public int End
		{
			get{return mEnd;}
			set{mEnd = value;}
		}
		/// <summary>
		/// Gets or sets the increment value.
		/// </summary>
		/// <value>The increment.</value>
		public int Increment
		{
			get{return mIncrement;}
			set{mIncrement = value;}
		}
		/// <summary>
		/// Gets or sets the expression used to evaluate the end of the loop.
		/// </summary>
		/// <value>The expression.</value>
		public ExpressionTypes Expression
		{
			get{return mExpression;}
			set{mExpression = value;}
		}
		#endregion
		#region Methods
        /// <summary>
        /// Evaluates whether the <see cref="Loop"/> is complete.
        /// </summary>
        /// <returns><see langword="true"/> if the loop is complete,
        /// otherwise <see langword="false"/>.</returns>
        private bool IncrementCounter ( )
        {
            bool endLoop = false;
            // The test runs on the value before it is incremented. With Start 0, End 3, Increment
            // 1 and Equal, the first three calls raise Iterate (moving the counter to 1, 2, 3) and
            // the fourth raises Complete.
            switch ( Expression )
            {
                case ExpressionTypes.Equal:
                    {
                        // Equal follows the step direction and ends on reaching or passing End, so
                        // an uneven step still stops. With Start 0, End 5 and Increment 2, the
                        // values run 0, 2, 4, 6, and 6 ends the loop. With a negative step, the
                        // loop ends once the value falls to End or below.
                        if ( mIncrement < 0 ? mCurrent <= mEnd : mCurrent >= mEnd )
                        {
                            endLoop = true;
                        }//if
                        break;
                    }
                case ExpressionTypes.GreaterThan:
                    {
                        if ( mCurrent > mEnd )
                        {
                            endLoop = true;
                        }//if
                        break;
                    }
                case ExpressionTypes.GreaterThanEqual:
                    {
                        if ( mCurrent >= mEnd )
                        {
                            endLoop = true;
                        }//if
                        break;
                    }
                case ExpressionTypes.LessThan:
                    {
                        if ( mCurrent < mEnd )
                        {
                            endLoop = true;
                        }//if
                        break;
                    }
                case ExpressionTypes.LessThanEqual:
                    {
                        if ( mCurrent <= mEnd )
                        {
                            endLoop = true;
                        }//if
                        break;
                    }
                case ExpressionTypes.NotEqual:
                    {
                        // NotEqual ends as soon as the value differs from End. With Start
                        // differing from End, the first call completes.
                        if ( mCurrent != mEnd )
                        {
                            endLoop = true;
                        }//if
                        break;
                    }
            }//switch
            // An Expression value outside the enum matches no case and always yields false, so the
            // loop then never completes.
            return endLoop;
        }//IncrementCounter -

        /// <summary>
        /// Executes the next iteration of the <see cref="Loop"/>.
        /// </summary>
		public void Loop()
		{
			
			// After completion the counter is back at Start, so the next Loop call begins a new
			// pass with no other reset needed.
			if (IncrementCounter())
			{
				//reset the counter
				mCurrent = mStart;
				//end the loop
				Complete?.Invoke ( this , new EventArgs ( ) );
			}//if
			else
			{
				//increment the counter
				mCurrent = mCurrent + mIncrement;
				//iterate
				Iterate?.Invoke ( this , new EventArgs ( ) );
			}//if - else
		}//Loop -
		#endregion
	}
}
