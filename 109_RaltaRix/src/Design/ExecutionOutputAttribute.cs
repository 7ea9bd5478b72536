/*
 * Marks a method or property as allowed, or not, to emit extra output data through the context's
 * SetParameter method; the choice is fixed at construction and read back through AllowOutput.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Specifies whether a method can emit output data using the context.SetParameter method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple=false)]
	public class ExecutionOutputAttribute : Attribute
	{
		/// <summary>
		/// Backing field for AllowOutput; with no setter, it cannot change after the attribute is
		/// created.
		/// </summary>
		private bool mAllowOutput;

		/// <summary>
		/// Initialize a new instance of <see cref="ExecutionOutputAttribute"/>.
		/// </summary>
		/// <param name="allowOutput">Flag indicating whether the method should allow additional output
		/// data to be emitted via the context.SetParameter method.</param>
		public ExecutionOutputAttribute(bool allowOutput)
		{
			mAllowOutput = allowOutput;
		}

		/// <summary>
		/// True to allow additional output data to be emitted via the context, SetParameter method.
		/// </summary>
		public bool AllowOutput{ get{ return mAllowOutput; } }

	}
}
