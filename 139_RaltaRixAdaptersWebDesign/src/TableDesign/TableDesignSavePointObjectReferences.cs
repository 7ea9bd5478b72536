/*
 * Maps objects met while writing a save point to small integer ids and maps the ids back. On the
 * way in and on the way out, a schema part is swapped for the part with the same Id in
 * ClonedSchemaIdPartMap. Ids therefore refer to map entries, not to the caller's objects.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters;
using RaltaRix.Design;
using RaltaRix.Adapters.Web.Controls;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	internal class TableDesignSavePointObjectReferences
	{
		/// <summary>
		/// Must be set before any ITableSchemaPart is passed in, because the constructor leaves it
		/// null.
		/// </summary>
		private Dictionary<Guid, ITableSchemaPart> schemaIdPartMap;
		private Dictionary<int, object> mIdToObjectReferenceMap;
		private Dictionary<object, int> mObjectReferenceToIdMap;

		public TableDesignSavePointObjectReferences()
		{
			mIdToObjectReferenceMap = new Dictionary<int, object>();
			mObjectReferenceToIdMap = new Dictionary<object, int>();
		}

		public Dictionary<Guid, ITableSchemaPart> ClonedSchemaIdPartMap
		{
			get { return schemaIdPartMap; }
			set { schemaIdPartMap = value; }
		}

		public int GetObjectReferenceId(object objectReference)
		{
			int objectReferenceId;

			ITableSchemaPart originalSchemaPart = objectReference as ITableSchemaPart;
			if (originalSchemaPart != null)
			{
				ITableSchemaPart clonedSchemaPart;
				schemaIdPartMap.TryGetValue(originalSchemaPart.Id, out clonedSchemaPart);
				objectReference = clonedSchemaPart;
			}


			// A null reference is encoded as -1. So is a schema part whose Id is missing from the
			// map, because TryGetValue leaves it null.
			if (objectReference == null)
			{
				return -1;
			}

			// check for an existing object reference.
			if (!mObjectReferenceToIdMap.TryGetValue(objectReference, out objectReferenceId))
			{
				// create new id/objectReference
				objectReferenceId = mIdToObjectReferenceMap.Count;
				// Ids are issued in order from the current count. The first distinct object gets 0
				// and the next gets 1, and a repeated object gets its existing id back.
				mIdToObjectReferenceMap.Add(objectReferenceId, objectReference);
				mObjectReferenceToIdMap.Add(objectReference, objectReferenceId);
			}

			return objectReferenceId;
		}

		public object DereferenceObjectReferenceId(int objectReferenceId)
		{
			if (objectReferenceId >= 0)
			{
				// An unknown non-negative id throws KeyNotFoundException. Negative ids, such as
				// the -1 used for null, return null.
				object objectReference = mIdToObjectReferenceMap[objectReferenceId];

				ITableSchemaPart clonedSchemaPart = objectReference as ITableSchemaPart;
				if (clonedSchemaPart != null)
				{
					ITableSchemaPart originalSchemaPart;
					schemaIdPartMap.TryGetValue(clonedSchemaPart.Id, out originalSchemaPart);
					objectReference = originalSchemaPart;
				}

				return objectReference;
			}

			return null;
		}
	}
}
