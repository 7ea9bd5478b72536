/*
 * Holds one reflection-only service class together with the runtime interface types it is
 * registered for, as singleton and as transient. Each add rejects null and ignores a type already
 * in its list, so both lists stay free of duplicates and keep first-add order. The properties
 * expose those lists directly as sequences.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core.ReflectionOnly;

namespace Torrovio.Core.ServiceManagement
{
	/// <summary>
	/// Service information.
	/// </summary>
	public class ServiceInfo : IServiceInfo
	{
		#region Private Fields

		/// <summary>
		/// Checked with Contains before each add, so the cost of an add grows with the list;
		/// duplicates are dropped without error.
		/// </summary>
		private readonly List<Type> mSingletonTypes = new List<Type>();

		private readonly List<Type> mTransientTypes = new List<Type>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceInfo"/> class.
		/// </summary>
		/// <param name="serviceType">Service type.</param>
		/// <exception cref="System.ArgumentNullException">serviceType</exception>
		public ServiceInfo(IReflectionOnlyType serviceType)
		{
			// Null is rejected here, so ServiceType is never null afterwards.
			ServiceType = serviceType ?? throw new ArgumentNullException("serviceType");
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Service type.
		/// </summary>
		/// <value>The type of the service.</value>
		public IReflectionOnlyType ServiceType { get; }

		/// <summary>
		/// Singleton types.
		/// </summary>
		/// <value>The singleton types.</value>
		public IEnumerable<Type> SingletonTypes
		{
			// Returns the live list, so later adds appear in a sequence already handed out, and
			// adding while it is being enumerated makes the enumeration throw.
			get { return mSingletonTypes; }
		}

		/// <summary>
		/// Transient types.
		/// </summary>
		/// <value>The transient types.</value>
		public IEnumerable<Type> TransientTypes
		{
			get { return mTransientTypes; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a singleton type.
		/// </summary>
		/// <param name="singletonType">Singleton type.</param>
		/// <exception cref="ArgumentNullException">singletonType</exception>
		public void AddSingletonType(Type singletonType)
		{
			if (singletonType == null)
			{
				throw new ArgumentNullException("singletonType");
			}

			// A second add of the same type is ignored silently.
			if (!mSingletonTypes.Contains(singletonType))
			{
				mSingletonTypes.Add(singletonType);
			}
		}

		/// <summary>
		/// Adds a transient type.
		/// </summary>
		/// <param name="transientType">Transient type.</param>
		/// <exception cref="ArgumentNullException">transientType</exception>
		public void AddTransientType(Type transientType)
		{
			if (transientType == null)
			{
				throw new ArgumentNullException("transientType");
			}

			if (!mTransientTypes.Contains(transientType))
			{
				mTransientTypes.Add(transientType);
			}
		}

		#endregion
	}
}
