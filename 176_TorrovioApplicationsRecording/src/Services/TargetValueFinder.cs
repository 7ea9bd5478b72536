/*
 * Reads a named value from a target by reflection on the target's runtime type; value recorders
 * use it to get the member they monitor. A method with that name is preferred over a property. A
 * missing member is logged as a warning and yields null rather than an exception.
 */
using System;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Services
{
	/// <summary>
	/// Locate a particular value from an <see cref="ITarget"/> instance.
	/// </summary>
	[Service(typeof(ITargetValueFinder), Containers = SupportedContainers.Studio)]
	public class TargetValueFinder : ITargetValueFinder
	{
        #region Constructors

        public TargetValueFinder(ILogger logger)
        {
            mLogger = logger;
        }

		#endregion

		#region Implementation of ITargetValueFinder

		/// <summary>
		/// Find a value from the target.
		/// </summary>
		/// <exception cref="ArgumentNullException">If target is a null reference.</exception>
		/// <exception cref="ArgumentNullException">If valueMember is a null reference.</exception>
		/// <param name="target">The target to interrogate for the value.</param>
		/// <param name="valueMember">The method or property to find and invoke.</param>
		/// <returns>The resulting value. May be a null reference.</returns>
		public object FindValue(ITarget target, string valueMember)
		{
			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			// An empty member name is rejected with ArgumentNullException, just as a null one is.
			if (string.IsNullOrEmpty(valueMember))
			{
				throw new ArgumentNullException(nameof(valueMember));
			}

			// Find and invoke the value member
			object value = null;
			// GetMethod and GetProperty given only a name search public members, so a non-public
			// member counts as missing.
			MemberInfo memberInfo = target.GetType().GetMethod(valueMember);

			if (memberInfo == null)
			{
				memberInfo = target.GetType().GetProperty(valueMember);
			}

			if (memberInfo != null)
			{
				if (memberInfo.MemberType == MemberTypes.Property)
				{
					var propertyInfo = (PropertyInfo)memberInfo;

					value = propertyInfo.GetValue(target);
				}
				else if (memberInfo.MemberType == MemberTypes.Method)
				{
					var methodInfo = (MethodInfo)memberInfo;

					// The method is invoked with no arguments, so only a parameterless method can
					// supply the value.
					value = methodInfo.Invoke(target, null);
				}
			}
			else
			{
				mLogger.LogWarning<TargetValueFinder>(IntegrationLoggerConsts.RECORDING, $"{nameof(TargetValueFinder)}.{nameof(FindValue)} - Unable to find member: {valueMember} in target: {target}");
			}

			return value;
		}

		#endregion

		#region Class Members

		private readonly ILogger mLogger;

		#endregion
	}
}
