using System;
using Torrovio.Applications.Recording.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Recorders
{
	/// <summary>
	/// Defines a recorder for an action on a target.
	/// </summary>
	public interface IActionRecorder : ITargetRecorder
	{
		#region Method Definitions

		/// <summary>
		/// Initialize the target.
		/// </summary>
		/// <param name="actionEvent">The event to monitor which will cause an action step to be recorded.</param>
		/// <param name="stepCreator">A helper class to add steps to a test.</param>
		/// <param name="valueFinder">A helper class to find value members on a target.</param>
		/// <param name="logger">A logger to record information messages to.</param>
		/// <param name="targetType">The type of target. Only targets of the specified type will be recorded.</param>
		void Initialize(string actionEvent, IStepCreator stepCreator, ITargetValueFinder valueFinder, ILogger logger, Type targetType);
		#endregion
    }
}
