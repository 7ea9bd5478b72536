/*
 * Backs a dialog that edits a JSON schema string. InitializeDialog must run first: it resets
 * Result and CloseWindow, loads the header and schema text, and fills the list of type choices.
 * Every save or conversion first passes through ValidateSchema, which clears earlier errors and
 * asks the injected IJsonScriptValidator for schema errors. Save copies Schema into Result and
 * Cancel sets Result to null, and both then set CloseWindow. The conversion commands replace
 * Schema with the validator's nullable output. A collapsible sample-data panel lets the user check
 * JSON data against the current schema.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Json.Schema;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Validators;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;

namespace Torrovio.Scripting.Design.ViewModels
{
	/// <summary>
	/// Registered as a singleton, so one instance serves every opening of the dialog, and
	/// InitializeDialog resets Result and CloseWindow on each call instead of relying on field
	/// defaults.
	/// </summary>
	[Service(typeof(JsonSchemaEditorViewModel), ServiceType = ServiceType.Singleton, SupportedContainers = SupportedContainers.All)]
	public class JsonSchemaEditorViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
	{
		private string mSchema;
		private string mJsonData;
		/// <summary>
		/// The panel starts collapsed, so only the show command is enabled at first.
		/// </summary>
		private Visibility mJsonDataVisible = Visibility.Collapsed;

		private string mHeader;
		private string mSubHeader;

		private bool mCloseWindow;

		/// <summary>
		/// Names of SchemaValueType members, sorted, with Null removed and "All" placed first; the
		/// selected entry comes back as the parameter of ConvertTypeToNullableExecute.
		/// </summary>
		private ObservableCollection<string> mSchemaNullableTypes;

		/// <summary>
		/// Assigned only by the injecting constructor; every validation, conversion and
		/// pretty-print goes through it.
		/// </summary>
		private readonly IJsonScriptValidator mJsonScriptValidator;

		/// <summary>
		/// Message that is displayed when Schema is valid.
		/// </summary>
		protected internal const string SCHEMA_VALID_MESSAGE = "JSON schema is valid.";

		/// <summary>
		/// Message that is displayed when JsonData is valid.
		/// </summary>
		protected internal const string JSON_DATA_VALID_MESSAGE = "Sample JSON data is valid for the JSON schema.";

		/// <summary>
		/// Message that is displayed when Json data is empty.
		/// </summary>
		protected internal const string JSON_DATA_EMPTY = "Sample JSON data cannot be null";

		/// <summary>
		/// Message that is displayed when schema is empty.
		/// </summary>
		protected internal const string JSON_SCHEMA_EMPTY = "JSON schema cannot be null";

		/// <summary>
		/// represent all value of SchemaValueType enum. Used to make all valu nullable in a schema data.
		/// </summary>
		protected internal const string JSON_SCHEMA_NULLABLE_TYPE_ALL = "All";

		/// <summary>
		/// Creates no commands and no validator; only the constructor below wires them.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public JsonSchemaEditorViewModel() { }

		public JsonSchemaEditorViewModel(IDIProvider diProvider,
			ICommandFactory commandFactory, IJsonScriptValidator jsonScriptValidator) : base(diProvider)
		{
			mJsonScriptValidator = jsonScriptValidator;

			// Created without a can-execute predicate, unlike the show and hide commands below.
			SaveSchemaCommand = commandFactory.CreateCommand(SaveSchemaExecute);
			CancelCommand = commandFactory.CreateCommand(CancelExecute);
			// Hide and show use opposite checks on JsonDataVisibility, so exactly one of them is
			// enabled at any time.
			HideJsonDataCommand = commandFactory.CreateCommand(HideJsonDataExecute, HideJsonDataCanExecute);
			ShowJsonDataCommand = commandFactory.CreateCommand(ShowJsonDataExecute, ShowJsonDataCanExecute);
			ValidateJsonDataCommand = commandFactory.CreateCommand(ValidateJsonDataExecute);
			ValidateSchemaCommand = commandFactory.CreateCommand(ValidateSchemaExecute);
			ConvertTypeToNullableCommand = commandFactory.CreateCommand(ConvertTypeToNullableExecute);
			ConvertNullTypeToNullableCommand = commandFactory.CreateCommand(ConvertNullTypeToNullableExecute);
		}

		/// <summary>
		/// Expects an object[] of exactly two items: the header first and the schema text second,
		/// for example new object[] { "Order", "{ \"type\": \"object\" }" }.
		/// </summary>
		public void InitializeDialog(object arguments = null)
		{
			if (arguments == null)
			{
				throw new ArgumentNullException(nameof(arguments));
			}
			// The as cast yields null for anything that is not an object array, so a single string
			// argument raises InvalidCastException rather than a null reference failure.
			object[] argArray = arguments as Object[];
			if (argArray == null)
			{
				throw new InvalidCastException("argArray is not a valid type.");
			}
			if (argArray.Length != 2)
			{
				throw new ArgumentException($"Expected 2 arguments, but received {argArray.Length}");
			}
			Result = null;
			CloseWindow = false;
			// A null item gives a null Header or Schema instead of throwing; a null schema is then
			// rejected later by ValidateSchema with JSON_SCHEMA_EMPTY.
			Header = argArray[0]?.ToString();
			Schema = argArray[1]?.ToString();
			SubHeader = "Schema - editor";
			SchemaNullableTypes = new ObservableCollection<string>(
				Enum.GetNames(typeof(SchemaValueType)).ToList().OrderBy(x => x.ToString()));
			// Null is offered by its own command, ConvertNullTypeToNullableCommand, so it is
			// removed from this list; "All" is inserted at index 0 after sorting so that it stays
			// at the top.
			SchemaNullableTypes.Remove(SchemaValueType.Null.ToString());
			SchemaNullableTypes.Insert(0, JSON_SCHEMA_NULLABLE_TYPE_ALL);
		}

		/// <summary>
		/// Holds the saved schema after Save, or null after Cancel or before any save.
		/// </summary>
		public string Result { get; set; }

		public string Schema
		{
			get { return mSchema; }
			set
			{
				mSchema = value;
				RaisePropertyChanged(nameof(Schema));
			}
		}

		public string JsonData
		{
			get { return mJsonData; }
			set
			{
				mJsonData = value;
				RaisePropertyChanged(nameof(JsonData));
			}
		}

		public Visibility JsonDataVisibility
		{
			get { return mJsonDataVisible; }
			set
			{
				mJsonDataVisible = value;
				RaisePropertyChanged(nameof(JsonDataVisibility));
			}
		}

		public string Header
		{
			get { return mHeader; }
			set
			{
				mHeader = value;
				RaisePropertyChanged(nameof(Header));
			}
		}

		public string SubHeader
		{
			get { return mSubHeader; }
			set
			{
				mSubHeader = value;
				RaisePropertyChanged(nameof(SubHeader));
			}
		}

		/// <summary>
		/// Set to true only by Save and Cancel; the raised property change is the signal that the
		/// dialog is finished.
		/// </summary>
		public bool CloseWindow
		{
			get { return mCloseWindow; }
			set
			{
				mCloseWindow = value;
				RaisePropertyChanged(nameof(CloseWindow));
			}
		}

		public ObservableCollection<string> SchemaNullableTypes
		{
			get
			{
				return mSchemaNullableTypes;
			}
			set
			{
				mSchemaNullableTypes = value;
				RaisePropertyChanged(nameof(SchemaNullableTypes));
			}
		}

		public ICommand SaveSchemaCommand { get; }

		public ICommand CancelCommand { get; }

		public ICommand HideJsonDataCommand { get; }

		public ICommand ShowJsonDataCommand { get; }

		public ICommand ValidateSchemaCommand { get; }

		public ICommand ValidateJsonDataCommand { get; }

		public ICommand ConvertTypeToNullableCommand { get; }

		public ICommand ConvertNullTypeToNullableCommand { get; }

		/// <summary>
		/// The dialog stays open when validation fails, and the errors raised by ValidateSchema
		/// remain shown.
		/// </summary>
		protected internal void SaveSchemaExecute(object parameter)
		{
			if (!ValidateSchema())
			{
				return;
			}
			Result = Schema;
			CloseWindow = true;
		}

		protected internal void CancelExecute(object parameter)
		{
			Result = null;
			CloseWindow = true;
		}

		protected internal void HideJsonDataExecute(object parameter)
		{
			JsonDataVisibility = Visibility.Collapsed;
		}

		protected internal void ShowJsonDataExecute(object parameter)
		{
			JsonDataVisibility = Visibility.Visible;
		}

		protected internal bool ShowJsonDataCanExecute(object parameter)
		{
			return JsonDataVisibility == Visibility.Collapsed;
		}

		protected internal bool HideJsonDataCanExecute(object parameter)
		{
			return JsonDataVisibility == Visibility.Visible;
		}

		/// <summary>
		/// Only a success adds a message here, because ValidateSchema has already raised any
		/// errors.
		/// </summary>
		protected internal void ValidateSchemaExecute(object parameter)
		{
			if (!ValidateSchema())
			{
				return;
			}
			RaiseInformation(SCHEMA_VALID_MESSAGE);
		}

		/// <summary>
		/// The schema is checked before the data, so when both are blank only JSON_SCHEMA_EMPTY is
		/// shown. The outcome depends only on whether the validator returned errors. Their messages
		/// are joined with no separator, so "A." and "B." become "A.B.".
		/// </summary>
		protected internal void ValidateJsonDataExecute(object parameter)
		{
			ClearErrors();
			if (string.IsNullOrWhiteSpace(Schema))
			{
				RaiseError(JSON_SCHEMA_EMPTY);
				return;
			}
			if (string.IsNullOrWhiteSpace(JsonData))
			{
				RaiseError(JSON_DATA_EMPTY);
				return;
			}
			var output = mJsonScriptValidator.IsJsonValid(Schema, JsonData, out IEnumerable<JsonScriptValidationError> validationErrors);
			if (validationErrors.Any())
			{
				var compleatedMessage = string.Empty;

				foreach (var validationError in validationErrors)
				{
					compleatedMessage += validationError.Message;
				}

				RaiseError(compleatedMessage);
				return;
			}
			RaiseInformation(JSON_DATA_VALID_MESSAGE);
			return;
		}

		/// <summary>
		/// Shared gate for save, validate and both conversions. ClearErrors runs first so that
		/// errors from an earlier run disappear. Whitespace-only text counts as empty. Returns true
		/// only when the validator reports no errors.
		/// </summary>
		protected internal bool ValidateSchema()
		{
			ClearErrors();
			if (string.IsNullOrWhiteSpace(Schema))
			{
				RaiseError(JSON_SCHEMA_EMPTY);
				return false;
			}
			mJsonScriptValidator.IsSchemaValid(Schema, out IEnumerable<JsonScriptValidationError> validationErrors);
			if (validationErrors.Any())
			{
				RaiseError(validationErrors);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The null check comes before validation, so a missing selection throws even when the
		/// schema is invalid.
		/// </summary>
		protected internal void ConvertTypeToNullableExecute(object parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}
			if (!ValidateSchema())
			{
				return;
			}
			SchemaValueType jsonSchemaValueType;
			if(parameter.ToString()==JSON_SCHEMA_NULLABLE_TYPE_ALL)
			{
				// "All" becomes the bitwise OR of every type except Null, matching the Null entry
				// that InitializeDialog removed from the list.
				jsonSchemaValueType = SchemaValueType.Object | SchemaValueType.Array | SchemaValueType.Boolean
					| SchemaValueType.String | SchemaValueType.Number | SchemaValueType.Integer;
			}
			else
			{
				// Any other entry must be an exact SchemaValueType name; Enum.Parse throws
				// ArgumentException for a name that is not in the enum.
				jsonSchemaValueType = (SchemaValueType)Enum.Parse(typeof(SchemaValueType), parameter.ToString());
			}
			var nullableResult = mJsonScriptValidator.ConvertNullablesInSchema(Schema, jsonSchemaValueType, out IEnumerable<JsonScriptValidationError> convertToNullableError);
			if (convertToNullableError.Any())
			{
				RaiseError(convertToNullableError);
				return;
			}
			string formatedResult = mJsonScriptValidator.PrettyPrint(nullableResult, out IEnumerable<JsonScriptValidationError> prittyPrintErrors);
			// If pretty-printing reports errors, the unformatted converted text is still kept, so
			// the conversion is not lost.
			Schema = prittyPrintErrors.Any() ? nullableResult : formatedResult;
		}

		/// <summary>
		/// The parameter is ignored; the conversion always targets SchemaValueType.Null.
		/// </summary>
		protected internal void ConvertNullTypeToNullableExecute(object parameter)
		{
			if (!ValidateSchema())
			{
				return;
			}
			var result = mJsonScriptValidator.ConvertNullablesInSchema(Schema, SchemaValueType.Null, out IEnumerable<JsonScriptValidationError> convertToNullableError);
			if (convertToNullableError.Any())
			{
				RaiseError(convertToNullableError);
				return;
			}
			string formatedResult = mJsonScriptValidator.PrettyPrint(result, out IEnumerable<JsonScriptValidationError> prittyPrintErrors);
			Schema = prittyPrintErrors.Any() ? result : formatedResult;
		}

		/// <summary>
		/// Flattens a list of validation errors into one message. An empty list returns without
		/// raising anything, so no blank error appears. Messages are appended with no separator.
		/// </summary>
		protected internal void RaiseError(IEnumerable<JsonScriptValidationError> errors)
		{
			if (!errors.Any())
			{
				return;
			}
			var consolidatedErrorMessage = new System.Text.StringBuilder();
			foreach (var error in errors)
			{
				consolidatedErrorMessage.Append(error.Message);
			}
			RaiseError(consolidatedErrorMessage.ToString());
		}
	}
}
