/*
 * Carries the state captured by an undo point: the schema, the match cache, the active table
 * section, and whether the point is a rollback point.
 */
using System;
using System.Diagnostics;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	/// <summary>
	/// Marked serializable so that these four fields can be written into a save point's stream.
	/// </summary>
	[Serializable]
  public class TableDesignSavePointDetails
  {
		private TableSchema mSchema;
		private TableMatchCache mMatchCache;
		private TableMatchCacheSection mActiveTableSection;
        private bool mRollBackPoint;

		public TableSchema Schema
		{
			[DebuggerStepThrough]
			get { return mSchema; }
			[DebuggerStepThrough]
			set { mSchema = value; }
		}

		public TableMatchCache MatchCache
		{
			[DebuggerStepThrough]
			get { return mMatchCache; }
			[DebuggerStepThrough]
			set { mMatchCache = value; }
		}

        /// <summary>
        /// The undo controller's RollBack and CanRollBack read this flag to decide where a rollback
        /// stops.
        /// </summary>
        public bool RollBackPoint
        {
            get { return mRollBackPoint; }
            set { mRollBackPoint = value; }
        }

		public TableMatchCacheSection ActiveTableSection
		{
			[DebuggerStepThrough]
			get { return mActiveTableSection; }
			[DebuggerStepThrough]
			set { mActiveTableSection = value; }
		}

  }
}
