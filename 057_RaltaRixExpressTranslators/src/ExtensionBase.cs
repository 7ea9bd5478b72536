/*
 * Base for extensions: Initialize receives the associated component and keeps it for derived
 * classes.
 */
using System;
using System.ComponentModel;
using RaltaRix.DynamicMembers.Extensions;

namespace RaltaRix.ExpressTranslators
{
	public class ExtensionBase : IExtension
	{
		/// <summary>
		/// Null until Initialize runs, and only Initialize sets it, so overrides must call the base
		/// method.
		/// </summary>
		protected IComponent Component { get; private set; }

		/// <summary>
		///     Method that is called by the runtime to initialize an extension.
		/// </summary>
		/// <param name="component">Component that the extension is associated with.</param>
		/// <exception cref="System.ArgumentNullException">component</exception>
		public virtual void Initialize(IComponent component)
		{
			if (component == null)
				throw new ArgumentNullException(nameof(component));

			Component = component;
		}
	}
}
