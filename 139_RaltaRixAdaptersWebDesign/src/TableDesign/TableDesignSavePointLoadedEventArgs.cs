/*
 * Event data for TableSchemaSavePointLoaded that hands the restored save point details to
 * subscribers. The details cannot be replaced after construction.
 */
using System;
using System.Diagnostics;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	internal class TableDesignSavePointLoadedEventArgs : EventArgs
	{
		private TableDesignSavePointDetails mSavePointDetails;

		public TableDesignSavePointLoadedEventArgs(TableDesignSavePointDetails savePointDetails)
		{
			mSavePointDetails = savePointDetails;
		}

		public TableDesignSavePointDetails SavePointDetails
		{
			[DebuggerStepThrough]
			get { return mSavePointDetails; }
		}
	}
}
