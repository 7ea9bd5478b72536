using System;
namespace RaltaRix.Automation.Debugging
{
	public class ControlNotCreatedException: System.ApplicationException
	{
		public Design.ComponentIdentity ControlId { get; }

		public ControlNotCreatedException(Design.ComponentIdentity controlId)
		{
			if (Design.ComponentIdentity.IsNullOrEmpty(controlId))
			{
				throw new ArgumentNullException(nameof(controlId));
			}
			this.ControlId = controlId;
		}

	}
}
