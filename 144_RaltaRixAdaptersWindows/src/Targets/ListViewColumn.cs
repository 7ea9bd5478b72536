/*
 * Holds one list view column's index and text, valid only while the view's LastUpdate still equals
 * the stamp taken when the column was created; once the view changes, reading either property
 * throws InvalidOperationException.
 */
using System;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets
{
	public class ListViewColumn : IListViewTargetColumn
	{
		private ListView mView;
		private int mIndex;
		private string mText;
		/// <summary>
		/// Stamp from the view, compared with its LastUpdate on every property read.
		/// </summary>
		private Guid mUpdate;

		public ListViewColumn(ListView view, int index, string text, Guid update)
		{
			mView = view;
			mIndex = index;
			mText = text;
			mUpdate = update;
		}

		#region IListViewTargetColumn Members

		public int Index
		{
			get 
			{
				if(mView.LastUpdate != mUpdate)
					throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");

				return mIndex; 
			}
		}

		public string Text
		{
			get 
			{
				if(mView.LastUpdate != mUpdate)
					throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");

				return mText; 
			}
		}

		#endregion
	}
}
