/*
 * Resolves a control of a given type from the DI provider and checks that it is a ContentControl.
 * If its DataContext implements IControlInitializer, the control is initialized with the caller's
 * arguments before it is returned.
 */
using System;
using System.Windows.Controls;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
	/// <summary>
	/// The control service used to provide controls and their models.
	/// </summary>
	[Registration(RegistrationType.Transient)]
	public class ControlService : IControlService
	{
		private readonly IDIProvider mDIProvider;

		/// <summary>
		/// The basic constructor.
		/// </summary>
		/// <param name="diProvider">The DI provider.</param>
		public ControlService(IDIProvider diProvider)
		{
			mDIProvider = diProvider;
		}

		/// <inheritdoc />
		public ContentControl GetControl<T>(object arguments = null)
		{
			return GetControl(typeof(T), arguments);
		}

		/// <inheritdoc />
		public ContentControl GetControl(Type controlType, object arguments = null)
		{
			if (controlType == null)
			{
				throw new ArgumentNullException(nameof(controlType));
			}

			var control = mDIProvider.GetInstance(controlType);
			// Any resolved object that is not a ContentControl, null included, raises
			// ArgumentException naming the type.
			if (control is not ContentControl returnControl)
			{
				throw new ArgumentException(
					$"Control of type {controlType} must be a {typeof(ContentControl)}.");
			}

			// The model must already be set as DataContext when the control is resolved; otherwise
			// the arguments are ignored.
			if (returnControl.DataContext is IControlInitializer model)
			{
				model.InitializeControl(arguments);
			}

			return returnControl;
		}
	}
}
