/*
 * Serializable exception that records the ComponentIdentity that could not be resolved and exposes
 * it through ComponentId.
 */
using System;
using Torrovio.Exceptions;

namespace RaltaRix.Design
{
	[Serializable()]
	public class CannotResolveComponentIdException : BaseApplicationException
	{
		private ComponentIdentity  mComponentId;
		
		/// <summary>
		/// Leaves ComponentId at its default value. This constructor and the identity-only one
		/// supply no message to the base.
		/// </summary>
		public CannotResolveComponentIdException()
		{
		}
		
		public CannotResolveComponentIdException(ComponentIdentity componentId)
		{
			mComponentId = componentId;
		}

		public CannotResolveComponentIdException(ComponentIdentity componentId, string msg)
			:base (msg)
		{
			mComponentId = componentId;
		}

		public ComponentIdentity ComponentId
		{
			get
			{	return mComponentId;  }
		}
	}
}
