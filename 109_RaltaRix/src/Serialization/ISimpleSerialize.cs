/*
 * Generic contract whose Serialize method returns a value of the chosen TSerializedType, letting a
 * complex type hand back a simpler form to serialize.
 */
namespace RaltaRix.Serialization
{
	/// <summary>
	/// For the purpose for simlifying the serialization of components
	/// (particularly complex ones), the interface ISimpleSerialize can
	/// be implemented on a given type.  This interface provides a simple
	/// mechanism for serializing the instance to an object that can be serialized
	/// </summary>
	public interface ISimpleSerialize<TSerializedType>
	{
		TSerializedType Serialize();
	}
}
