/*
 * Marks an event of a design component whose subscription should be forced onto a new thread; the
 * flag is fixed by the constructor.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Used on an <see cref="IDesignComponent"/> event to force the event to fire on
	/// a new thread.
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Event)]
	public class ForceOnNewThreadAttribute : Attribute
	{
		/// <summary>
		/// The true initializer is always overwritten, since the only constructor assigns this
		/// field.
		/// </summary>
		private bool mUseNewThread = true;
		/// <summary>
		/// Flag indicating whether the event subscription should be forced onto a new thread.
		/// </summary>
		public bool UseNewThread { get { return mUseNewThread; } }

		/// <summary>
		/// Initialize a new instance of <see cref="ForceOnNewThreadAttribute"/>.
		/// </summary>
		/// <param name="useNewThread">Flag indicating whether the event subscription should be forced onto a new thread.</param>
		public ForceOnNewThreadAttribute (bool useNewThread)
		{
			mUseNewThread = useNewThread;
		}
	}
}
