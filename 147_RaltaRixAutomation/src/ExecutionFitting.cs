/*
 * Defines a header fitting that binds an input method of one component to an output event of
 * another. It serves both ordinary methods and events and named dynamic entries such as the
 * NoExceptions and Exception fittings built by ExceptionHost. Both constructors copy the component
 * ids and members into the base fitting. They differ only in where the display name comes from.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using System;

namespace RaltaRix.Automation
{
    /// <summary>
    /// A special fitting class that provides additional behaviors that help to facilitate binding code to the execution of a BFT or community.
    /// For dynamics, <see cref="MethodInfo"/> members of a BFT can be wired to a dynamic execution fitting.  Additionally, for regular
    /// code generated executions, the framework provides start and stop events that can be wired to execution fittings in order to bind code
    /// to the start or stop of execution (for example).
    /// </summary>
    public class ExecutionFitting : BaseFitting
	{
        /// <summary>
        /// Gets the type of the fitting:  This should ALWAYS be a <see cref="FittingType.Header"/> fitting type.
        /// </summary>
        /// <value>The type of the fitting.</value>
		public override FittingType FittingType
		{
			get
			{
				return FittingType.Header;
			}
		}

		/// <summary>
		/// Constructor used for regular system methods and events
		/// </summary>
		/// <param name="inComponentIdentity">The in componentIdentity.</param>
		/// <param name="inMember">The in member.</param>
		/// <param name="outComponentIdentity">The out componentIdentity.</param>
		/// <param name="outMember">The out member.</param>
		public ExecutionFitting(ComponentIdentity inComponentIdentity, MethodInfo inMember, ComponentIdentity outComponentIdentity, EventInfo outMember, IServiceProvider serviceProvider) : base(serviceProvider)
		{
			base.InComponentId = inComponentIdentity;
			base.OutComponentId = outComponentIdentity;
			base.InMember = inMember;
			base.OutMember = outMember;

			// The display name comes from the input method's name. When inMember is null, the
			// base's display name is left untouched, so an event-only fitting keeps whatever the
			// base starts with.
			if (inMember != null)
			{
				base.DisplayName = inMember.Name;
			}
		}

		/// <summary>
		/// Constructor used to create a dynamic execution fitting
		/// <para>Note: The <paramref name="displayName"/> paramter denotes the display name to be used in the BFT.  This should be a friendly name.</para>
		/// </summary>
		/// <param name="displayName">The display name that will be shown in a BFT diagram.</param>
		/// <param name="inComponentIdentity">The unique id.</param>
		/// <param name="inMember">The in member.</param>
		/// <param name="outComponentIdentity">The out componentIdentity.</param>
		/// <param name="outMember">The out member.</param>
		public ExecutionFitting(string displayName, ComponentIdentity inComponentIdentity, MethodInfo inMember, ComponentIdentity outComponentIdentity, EventInfo outMember, IServiceProvider serviceProvider) : base(serviceProvider)
		{
			base.InComponentId = inComponentIdentity;
			base.OutComponentId = outComponentIdentity;
			base.InMember = inMember;
			base.OutMember = outMember;
			// The display name is set unconditionally here, so a supplied friendly name is used
			// even when an input method is present.
			base.DisplayName = displayName;
		}
	}
}
