using System;
using System.Collections.Generic;
using Torrovio.Core.ReflectionOnly;

namespace Torrovio.Core.ServiceManagement
{
	/// <summary>
	/// A service class and the interface types it serves as a singleton or as a transient.
	/// </summary>
	public interface IServiceInfo
	{
		IReflectionOnlyType ServiceType { get; }

		IEnumerable<Type> SingletonTypes { get; }

		IEnumerable<Type> TransientTypes { get; }

		void AddSingletonType(Type singletonType);

		void AddTransientType(Type transientType);
	}
}
