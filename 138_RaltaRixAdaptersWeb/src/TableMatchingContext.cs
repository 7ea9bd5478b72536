/*
 * Carries the matcher's current position: the row being examined, the index of the schema part
 * within the current schema container, the schema and cache containers at this level, and a
 * lookahead depth. A link to the enclosing context chains nested levels together. Clone lets a
 * caller branch off a copy whose chain can be changed without disturbing the original.
 */
using System;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// A helper class passed during matching to contain context information about
	/// where matching currently is.  Contains references to the container objects
	/// on both the schema structure and the cache object structure.
	/// </summary>
	internal class TableMatchingContext : ICloneable
	{
        private int mLookaheadLevel;
		/// <summary>
		/// Plain settable fields; nothing here validates ranges or keeps Row and SchemaPartIndex
		/// consistent with the containers.
		/// </summary>
		private int mRow;
		private int mSchemaPartIndex;
		private ITableMatchCacheContainer mMatchCacheContainer;
		private ITableSchemaContainer mSchemaContainer;
        private TableMatchingContext mParentContext;

		#region Properties

        public int Row
        {
            get { return mRow; }
            set { mRow = value; }
        }

        public int SchemaPartIndex
        {
            get { return mSchemaPartIndex; }
            set { mSchemaPartIndex = value; }
        }

        public ITableSchemaContainer SchemaContainer
        {
            get { return mSchemaContainer; }
            set { mSchemaContainer = value; }
        }

        public ITableMatchCacheContainer MatchCacheContainer
        {
            get { return mMatchCacheContainer; }
            set { mMatchCacheContainer = value; }
        }

        public TableMatchingContext ParentContext
        {
            get { return mParentContext; }
            set { mParentContext = value; }
        }

        public int LookaheadLevel
        {
            get { return mLookaheadLevel; }
            set { mLookaheadLevel = value; }
        }

		#endregion

		#region Methods

		/// <summary>
		/// Returns a string representation of this context.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            return "Container : [" + (this.mSchemaContainer == null ? "" : this.mSchemaContainer.ToString()) + "], SchemaPartIndex: [" + this.mSchemaPartIndex + "]";
        }

		#endregion

        #region ICloneable

        /// <summary>
        /// creates a shallow copy and sets it's parent context to a shallow copy of its parent context, recursively.
        /// 
        /// BECAUSE parent context is not a primative, we need to override the clone implementation to create a copy 
        /// of parent context.  Otherwise parentcontext will always point to the original context's parent context.
        /// 
        /// Only creates a new instance of the parent context, none of its children.  We only produce a shallow copy. 
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies every field, including the container references, which stay
            // shared with the original.
            TableMatchingContext newInstance = (TableMatchingContext)MemberwiseClone();

            if (mParentContext != null)
            {
                // Recursively copies every ancestor, so a chain three levels deep yields three new
                // context objects. Changing the Row of the clone's parent therefore leaves the
                // original chain untouched.
                newInstance.mParentContext = (TableMatchingContext)mParentContext.Clone();
            }

            return newInstance;
        }

        #endregion
    }
}
