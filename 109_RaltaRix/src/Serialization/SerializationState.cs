/*
 * Tells whether serialization is currently reading data or writing it.
 */
namespace RaltaRix.Serialization
{
	public enum SerializationState
	{
		Read,
		Write
	}
}
