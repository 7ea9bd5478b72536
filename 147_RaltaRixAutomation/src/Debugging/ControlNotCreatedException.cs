/*
 * Exception carrying the identity of a control that was not created; the constructor rejects a
 * null or empty identity with ArgumentNullException.
 */
using System;
namespace RaltaRix.Automation.Debugging
{
	public class ControlNotCreatedException: System.ApplicationException
	{
		public RaltaRix.Design.ComponentIdentity ControlId { get; }

		public ControlNotCreatedException(RaltaRix.Design.ComponentIdentity controlId)
		{
			if (RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(controlId))
			{
				throw new ArgumentNullException(nameof(controlId));
			}
			this.ControlId = controlId;
		}

	}
}
