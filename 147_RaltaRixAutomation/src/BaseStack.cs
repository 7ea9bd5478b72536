/*
 * Abstract per-session call stack that derives from MarshalByRefObject, so instances are used by
 * reference across application domain boundaries. Each stack gets its own Guid session id when
 * created. Subclasses supply the running automator, the root of any chain of parent stacks, an
 * internal reference count with increment and decrement, and lookups for whether a component
 * identity is on the stack or created there and for its local instance.
 */
using System;

using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.Security;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Represents instance data.
	/// </summary>
	public abstract class BaseStack : MarshalByRefObject
	{
        #region [members]

        /// <summary>
        /// Gets the unique id for this call stack.
        /// </summary>
        public Guid SessionId { get { return this.mSessionId; } }

		///<summary>
		/// Returns the Automator running this stack.
		///</summary>
		public abstract Automator Automator {get;}

		/// <summary>
		/// Returns the root stack.  In a simple stack setup with no parent stacks, the value returned will be this instance.
		/// </summary>
		public abstract BaseStack RootStack {get;}

		/// <summary>
		/// Returns the number of references to this stack.
		/// </summary>
		internal abstract int RefCount {get;}

        #endregion

        #region [internal methods]

        /// <summary>
        /// Increments the number of references to this stack.
        /// </summary>
        internal abstract void IncrementRefCount();

        /// <summary>
        /// Decrements the number of references to this stack.
        /// </summary>
        internal abstract void DecrementRefCount();

        #endregion

        #region [public methods]

        /// <summary>
		/// Determines if the specified id exists somewhere on this stack.
		/// </summary>
		/// <param name="compId">The id in question.</param>
		/// <returns>A boolean value indicating the result.</returns>
        public abstract bool ExistsOnStack(ComponentIdentity compId);

		/// <summary>
		/// Determines if the specified identity has been created on the stack.
		/// </summary>
		/// <param name="compId">The id to test.</param>
        /// <returns>A boolean value indicating the result.</returns>
        public abstract bool IsCreated(ComponentIdentity compId);
		
		/// <summary>
		/// Gets the instance specified by the supplied id.
		/// </summary>
		/// <param name="compId">The instance id.</param>
		/// <returns>The instance.</returns>
        public abstract object GetLocal(ComponentIdentity compId);

        #endregion

        /// <summary>
        /// Assigned once by the field initializer and never reassigned, so the id stays fixed for
        /// the stack's lifetime.
        /// </summary>
        private Guid mSessionId = Guid.NewGuid();
    }
}
