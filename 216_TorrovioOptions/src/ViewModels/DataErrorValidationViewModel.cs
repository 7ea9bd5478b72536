/*
 * Turns property grid validation events into errors on this view model. An added error is raised
 * for its property, a removed one clears that property's errors, and any other action is ignored.
 */
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.UI;

namespace Torrovio.Options.ViewModels
{
	public class DataErrorValidationViewModel : ModelBindableBase
	{
		public DataErrorValidationViewModel(ICommandFactory commandFactory)
		{
			ErrorCommand = commandFactory.CreateCommand(ErrorExecute);
		}

		public ICommand ErrorCommand { get; }

		protected internal void ErrorExecute(object parameter)
		{
			// Null fails this type test too, so a null parameter throws rather than being skipped.
			if (parameter is not PropertyGridValidationErrorEventArgs eventArgs)
			{
				throw new System.ArgumentException($"Argument of {typeof(PropertyGridValidationErrorEventArgs)} is expected.");
			}

			switch (eventArgs.Action)
			{
				case System.Windows.Controls.ValidationErrorEventAction.Added:
					RaiseError(eventArgs.PropertyName, eventArgs.Error);
					break;
				case System.Windows.Controls.ValidationErrorEventAction.Removed:
					ClearErrors(eventArgs.PropertyName);
					break;
			}
		}
	}
}
