using System;
using Torrovio.Exceptions;
using System.Runtime.CompilerServices;

namespace RaltaRix
{
    #region ServiceNotAvailableException

    /// <summary>
    /// Exception class.  Thrown when unable to reference a service that is required
    /// for the operation.
    /// </summary>
	[Serializable]
	public class ServiceNotAvailableException : Torrovio.Exceptions.BaseApplicationException
	{
		#region consts

		const string EXCEPTION_MESSAGE = "Could not get reference to {0}.";

		#endregion

		#region Ctors

		public ServiceNotAvailableException()
		{
		}

		/// <summary>
		/// serviceType must not be null, because FullName is read while building the message. For
		/// example, typeof(IPersistenceService) gives "Could not get reference to
		/// RaltaRix.Services.IPersistenceService."
		/// </summary>
		public ServiceNotAvailableException(Type serviceType) : base(String.Format(EXCEPTION_MESSAGE, serviceType.FullName))
		{
			ServiceType = serviceType;
		}

		/// <summary>
		/// The extra message is appended after two spaces.
		/// </summary>
		public ServiceNotAvailableException(Type serviceType, string message)
			: base(String.Format(EXCEPTION_MESSAGE, serviceType.FullName) + "  " + message)
		{
			ServiceType = serviceType;
		}

		/// <summary>
		/// With this constructor and the parameterless one, ServiceType stays null.
		/// </summary>
		public ServiceNotAvailableException(string message) : base(message)
		{
		}


		#endregion

		public readonly Type ServiceType;
	}
    #endregion

    #region TypeMismatchException
	
	[Serializable]
	public class TypeMismatchException<T> : Torrovio.Exceptions.BaseApplicationException 
	{
		#region consts and private

		const string EXCEPTION_MESSAGE = "Instance {0} must be of {1} type.";

		#endregion

		#region Ctors

		public TypeMismatchException()
		{
		}

		/// <summary>
		/// A null instance formats as empty text. For example, instance 5 with T = string gives
		/// "Instance 5 must be of System.String type."
		/// </summary>
		public TypeMismatchException(object instance) : base(String.Format(EXCEPTION_MESSAGE, instance, typeof(T)))
		{
			
		}

		public TypeMismatchException(string message)
			: base(message)
		{
		}

		#endregion
	}
    #endregion
}
