/*
 * Grades serializer errors as Normal or Catastrophic, stored in a single byte.
 */
namespace RaltaRix.Serialization
{
	public enum SerializerExceptionSeverity : byte
	{
		Normal,
		Catastrophic
	}
}
