/*
 * Replaces an object's serialized content with a single integer id from a shared
 * TableDesignSavePointObjectReferences table.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	internal class TableDesignSavePointSerializationSurrogate
	{
		private TableDesignSavePointObjectReferences mObjectReferenceMap;

		public TableDesignSavePointSerializationSurrogate(TableDesignSavePointObjectReferences objectReferenceMap)
		{
			mObjectReferenceMap = objectReferenceMap;
		}

		/// <summary>
		/// Settable, so the same surrogate can be pointed at a different reference table.
		/// </summary>
		public TableDesignSavePointObjectReferences ObjectReferenceMap
		{
			[DebuggerStepThrough]
			get { return this.mObjectReferenceMap; }
			[DebuggerStepThrough]
			set { this.mObjectReferenceMap = value; }
		}

		public void GetObjectData(Object obj, SerializationInfo info, StreamingContext context)
		{
			int objectReferenceId = this.mObjectReferenceMap.GetObjectReferenceId(obj);
			// Only the id is written, under the name objectReferenceId. A null object, or a schema
			// part with no mapped counterpart, writes -1.
			info.AddValue("objectReferenceId", objectReferenceId);
		}
	}
}
