/*
 * Holds two flags, Consumable and IsAdapter. It is marked obsolete with error set to true, so any
 * use of it fails to build.
 */
using System;

namespace RaltaRix.Design
{
	[Obsolete("There is no standalone compiler that would required it anymore.", true)]
	public class BuildAttribute : Attribute
	{
		public readonly bool Consumable;
		public readonly bool IsAdapter;

		/// <summary>
		/// The one-argument form sets IsAdapter to false.
		/// </summary>
		public BuildAttribute(bool consumable)
			: this(consumable, false)
		{
		}

		public BuildAttribute(bool consumable, bool isAdapter)
		{
			Consumable = consumable;
			IsAdapter = isAdapter;
		}
	}
}
