// The save point part of TableDesignUndoController. A save point keeps its details
// serialized; the objects of TYPES_TO_SERIALIZE_AS_REFERENCE_ID are written as reference ids (schema parts
// as their copies in the save point's cloned schema) and read back as the same objects.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	internal partial class TableDesignUndoController
	{
		private TableDesignSavePoint CreateSavePoint(TableDesignSavePointDetails savePointDetails)
		{
			TableSchema clonedSchema = (TableSchema)savePointDetails.Schema.Clone();
			TableDesignSavePointObjectReferences objectReferences = new TableDesignSavePointObjectReferences();
			objectReferences.ClonedSchemaIdPartMap = clonedSchema.GenerateSchemaIdPartMap();

			MemoryStream stream = new MemoryStream();
			CreateFormatter(objectReferences).Serialize(stream, savePointDetails);
			return new TableDesignSavePoint(stream, objectReferences, clonedSchema);
		}

		private static TableDesignSavePointDetails DeserializeSavePointDetails(TableDesignSavePoint tableDesignSavePoint)
		{
			Stream stream = tableDesignSavePoint.SerializedDetails;
			stream.Position = 0;
			return (TableDesignSavePointDetails)CreateFormatter(tableDesignSavePoint.ObjectReferences).Deserialize(stream);
		}

		private static BinaryFormatter CreateFormatter(TableDesignSavePointObjectReferences objectReferences)
		{
			SurrogateSelector selector = new SurrogateSelector();
			ReferenceSurrogate surrogate = new ReferenceSurrogate(new TableDesignSavePointSerializationSurrogate(objectReferences));
			StreamingContext context = new StreamingContext(StreamingContextStates.All);
			foreach (Type type in TYPES_TO_SERIALIZE_AS_REFERENCE_ID)
				selector.AddSurrogate(type, context, surrogate);
			return new BinaryFormatter(selector, context);
		}

		/// <summary>
		/// Writes an object as its reference id and reads it back from the same id.
		/// </summary>
		private sealed class ReferenceSurrogate : ISerializationSurrogate
		{
			private readonly TableDesignSavePointSerializationSurrogate mSurrogate;

			public ReferenceSurrogate(TableDesignSavePointSerializationSurrogate surrogate)
			{
				mSurrogate = surrogate;
			}

			public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
			{
				mSurrogate.GetObjectData(obj, info, context);
			}

			public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
			{
				return mSurrogate.ObjectReferenceMap.DereferenceObjectReferenceId(info.GetInt32("objectReferenceId"));
			}
		}
	}
}
