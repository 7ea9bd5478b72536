/*
 * Contract that rebuilds a design component from its XML text and an id. The second overload also
 * takes an IComponentCreator, and both let the caller choose whether type information is created.
 */
using System;

using RaltaRix.Design;

namespace RaltaRix.Serialization.Wrappers
{
	public interface IDesignComponentDeserializer
	{
		IDesignComponent Deserialize(IServiceProvider serviceProvider, string designCompXml, string id, bool createTypeInfo);
		IDesignComponent Deserialize(IComponentCreator compCreator, IServiceProvider serviceProvider, string designCompXml, string id, bool createTypeInfo);
	}
}
