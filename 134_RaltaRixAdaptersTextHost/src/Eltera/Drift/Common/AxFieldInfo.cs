/*
 * Value type describing one field: its index, text, row, column, width and linear start offset on
 * the screen. Both constructors fill the same six Int32 fields. Since it is a struct, casting an
 * entry out of an `ArrayList` unboxes a copy, so setting a property on that copy leaves the list
 * entry unchanged.
 */
using System;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.Common
{
    public struct AxFieldInfo
    {
        private string mText;
        private Int32 mFieldIndex;
        private Int32 mColumn;
        private Int32 mRow;
        private Int32 mWidth;
        /// <summary>
        /// Linear screen offset used by `FindNextField` for its search and by `PositionSorter` for
        /// ordering.
        /// </summary>
        private Int32 mStartOffset;

        #region Constructor
        /// <summary>
        /// Accepts 16-bit arguments for callers that have them; each value is widened into the
        /// Int32 field.
        /// </summary>
        public AxFieldInfo(Int16 fieldIndex, String text,
            Int16 column, Int16 row, Int16 width, Int32 startOffset)
        {
            mFieldIndex = fieldIndex;
            mText = text;
            mColumn = column;
            mRow = row;
            mWidth = width;
            mStartOffset = startOffset;
        }

        public AxFieldInfo(Int32 fieldIndex, String text,
            Int32 column, Int32 row, Int32 width, Int32 startOffset)
        {
            mFieldIndex = fieldIndex;
            mText = text;
            mColumn = column;
            mRow = row;
            mWidth = width;
            mStartOffset = startOffset;
        }
        #endregion
            #region Properties
        public Int32 FieldIndex
        {
            get { return mFieldIndex; }
            set { mFieldIndex = value; }
        }

        public String Text
        {
            get { return mText; }
            set { mText = value; }
        }

        public Int32 Column
        {
            get { return mColumn; }
            set { mColumn = value; }
        }

        public Int32 Row
        {
            get { return mRow; }
            set { mRow = value; }
        }

        public Int32 Width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public Int32 StartOffset
        {
            get { return mStartOffset; }
            set { mStartOffset = value; }
        }

        #endregion        
    }
}
