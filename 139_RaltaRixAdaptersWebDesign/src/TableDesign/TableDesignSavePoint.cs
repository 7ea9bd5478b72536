/*
 * Holds one undo entry: a stream of serialized details, the object-reference table used to write
 * it, and a schema. Only the stream is released on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	internal class TableDesignSavePoint : IDisposable
	{
		private Stream mSerializedDetails;
		private TableDesignSavePointObjectReferences mObjectReferences;
		private TableSchema mSchema;

		public TableDesignSavePoint(Stream serializedDetails,
			TableDesignSavePointObjectReferences objectReferences, TableSchema schema)
		{
			mSerializedDetails = serializedDetails;
			mObjectReferences = objectReferences;
			mSchema = schema;
		}

		public TableDesignSavePointObjectReferences ObjectReferences
		{
			[DebuggerStepThrough]
			get { return mObjectReferences; }
		}

		public Stream SerializedDetails
		{
			[DebuggerStepThrough]
			get { return mSerializedDetails; }
		}

		public TableSchema Schema
		{
			[DebuggerStepThrough]
			get { return mSchema; }
			set { mSchema = value; }
		}

		/// <summary>
		/// Disposes the stream once and then nulls it. Repeated Dispose calls do nothing, and
		/// SerializedDetails returns null afterwards.
		/// </summary>
		public void Dispose()
		{
			if (mSerializedDetails != null)
			{
				mSerializedDetails.Dispose();
				this.mSerializedDetails = null;
			}
		}
	}
}
