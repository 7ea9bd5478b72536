/*
 * Bit flags that adjust serialization. Each named option is a power of two, so options combine
 * with bitwise OR. For example, SerializeUndoOnlyObjects | SpecifiedPropertiesOnly is 1 | 4 = 5,
 * and Default (0) means no option is set.
 */
using System;

namespace RaltaRix.Serialization
{
	[Flags]
	public enum SerializationFlags
	{
		Default							= 0,
		SerializeUndoOnlyObjects		= 1,
		IgnoreCustomSerialization		= 2,
		SpecifiedPropertiesOnly			= 4,
		SuppressTopLevelId				= 8
	}
}
