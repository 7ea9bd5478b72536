/*
 * Builds the launch dialog for one automation. The entry point's parameters are read into
 * ParameterModel entries, each paired with an editing control chosen by its type and sensitivity,
 * and only the input entries are shown in the list. Text fields share one remembered value, which
 * is stored on focus and restored when a conversion check fails on focus-out or Enter. Complex
 * types get an object instance that is edited in a separate property grid dialog. Run and Cancel
 * end the dialog through DialogResult, and the entries stay in AutomationParameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.UI;
using Torrovio.Core.UI.Controls;
using Torrovio.RobotRuntimeHelper.Models;
using Torrovio.RobotRuntimeHelper.Services;
using Torrovio.RobotRuntimeHelper.UI.Controls;
using SensitiveData = Torrovio.RaltaRix.SensitiveData;
using Key = System.Windows.Input.Key;

namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    public partial class AutomationLaunchWindow : TorrovioWindow
    {
        #region Fields

        /// <summary>
        /// Last text accepted in a text field. One value is shared by all fields, so it reflects
        /// only the field that most recently got focus or passed conversion.
        /// </summary>
        private string mEditingValue;
        private ISensitiveDataService mSensitiveDataService;
        private IComponentIndexService mComponentIndexService;
          private readonly RobotRuntimeHelperService mRobotRuntimeHelperService;
        private readonly IServiceProvider mServiceProvider;
        private const int FIELD_HEIGHT = 30;
        private const string INPUTS_HEADER_FORMAT = "Inputs ({0})";
        private const string RESULT_PARAMETER_NAME = "Result";

        #endregion

        #region Properties

        /// <summary>
        /// Holds every input, output and return-value entry in extraction order; the list view
        /// shows only the inputs, through its filter.
        /// </summary>
        public List<ParameterModel> AutomationParameters { get; } = [];

        #endregion

        #region Constructors

        public AutomationLaunchWindow(Window owner, AutomationItemModel automationItem, RobotRuntimeHelperService robotRuntimeHelperService, IServiceProvider serviceProvider)
        {
            DataContext = new object();
            mRobotRuntimeHelperService = robotRuntimeHelperService;
            mServiceProvider = serviceProvider;
            // Both services must be resolved before ExtractParameters, since IsParameterSensitive
            // uses them for every parameter.
            mSensitiveDataService = mServiceProvider.GetService<ISensitiveDataService>(true);
            mComponentIndexService = mServiceProvider.GetService<IComponentIndexService>(true);

            Owner = owner;
            SubHeader = automationItem.Name;
            InitializeComponent();

            // Without an automator or an entry point the list stays empty and the header reads
            // Inputs (0).
            var ep = automationItem.Automator?.GetEntryPoint();
            if (ep != null)
            {
                ExtractParameters(ep);
            }

            //Initialize List View
            lvParameters.ItemsSource = AutomationParameters;
            // Outputs and the return value stay in AutomationParameters but are hidden here.
            // Items.Count then counts the filtered view: for example, three inputs, one out
            // parameter and a result give Inputs (3).
            lvParameters.Items.Filter = i => i is ParameterModel model && model.ParameterMode == AutomationParameterMode.Input;
            lvParameters.Items.Refresh();
            tbInputs.Text = string.Format(INPUTS_HEADER_FORMAT, lvParameters.Items.Count);
        }

        /// <summary>
        /// Reports whether a parameter maps to a sensitive component. With no proxy id, or no
        /// component instance for that id, the answer is false; otherwise the sensitive data
        /// service decides.
        /// </summary>
        private bool IsParameterSensitive(EntryPoint entryPoint, string parameterName)
        {
            var proxyId = entryPoint.GetParamProxyId(parameterName);
            if (ComponentIdentity.IsNullOrEmpty(proxyId))
                return false;

            var com = mComponentIndexService.GetInstance(proxyId);
            if (com == null)
                return false;

            return mSensitiveDataService.IsSensitive(com);
        }

        /// <summary>
        /// Turns the entry point's parameters into models in the order GetParameters returns them,
        /// then appends a Result entry for a non-void return type. Fixup runs first so the entry
        /// point is prepared with the service provider before it is queried. A null parameter list
        /// returns before the return type is checked, so no Result entry is added in that case.
        /// </summary>
        private void ExtractParameters(EntryPoint entryPoint)
        {
            entryPoint.Fixup(mServiceProvider);
            var parameters = entryPoint.GetParameters();
            if (parameters == null)
                return;
            

            foreach (var entryParameter in parameters)
            {
                var model = new ParameterModel
                {
                    Name = entryParameter.AliasName,
                    Type = entryParameter.ParameterType,
                    IsSensitive = IsParameterSensitive(entryPoint, entryParameter.Name)
                };

                // Out parameters get a disabled text box; they are added to the list, but the
                // view's filter hides them.
                if (entryParameter.IsOut)
                {
                    model.ParameterMode = AutomationParameterMode.Output;
                    model.ValueControl = new TextBoxExtended { IsEnabled = false };
                    AutomationParameters.Add(model);
                    continue;
                }
                model.ParameterMode = AutomationParameterMode.Input;
                // DateTime gets a date picker, bool gets a BoolSelector, and string, float,
                // double, int and SensitiveData get a text field. Every other type gets a complex
                // field.
                if (entryParameter.ParameterType == typeof(DateTime))
                {
                    var datePicker = new DatePickerExtended { Height = FIELD_HEIGHT };
                    datePicker.CalendarClosed += DatePicker_OnCalendarClosed;
                    model.ValueControl = datePicker;
                }
                else if (entryParameter.ParameterType == typeof(bool))
                {
                    model.ValueControl = new BoolSelector();
                }
                else if (entryParameter.ParameterType == typeof(string) ||
                         entryParameter.ParameterType == typeof(float) ||
                         entryParameter.ParameterType == typeof(double) ||
                         entryParameter.ParameterType == typeof(int) ||
                         entryParameter.ParameterType == typeof(SensitiveData))
                {
                    // For value types the field starts with the type's default as text, for
                    // example "0" for int; reference types start with no text.
                    if (model.IsSensitive)
                    {
                        var sensitiveBox = new SensitiveDataField()
                        {
                            Height = FIELD_HEIGHT,
                            Tag = model,
                            Text = entryParameter.ParameterType.IsValueType ? Activator.CreateInstance(entryParameter.ParameterType)?.ToString() : null
                        };
                        // The same three handlers serve both field kinds. They accept the field
                        // through ITextField and find its model in Tag.
                        sensitiveBox.GotFocus += TextBox_GotFocus;
                        sensitiveBox.KeyDown += TextBox_KeyDown;
                        sensitiveBox.LostFocus += TextBox_LostFocus;
                        model.ValueControl = sensitiveBox;
                    }
                    else
                    {
                        var textBox = new TextBoxExtended
                        {
                            Height = FIELD_HEIGHT,
                            Tag = model,
                        };
                        if (entryParameter.ParameterType.IsValueType)
                        {
                            textBox.Text = Activator.CreateInstance(entryParameter.ParameterType)?.ToString();
                        }

                        textBox.GotFocus += TextBox_GotFocus;
                        textBox.KeyDown += TextBox_KeyDown;
                        textBox.LostFocus += TextBox_LostFocus;
                        model.ValueControl = textBox;
                    }
                }
                else
                {
                    CreateComplexField(model);
                }
                AutomationParameters.Add(model);
            }
            //add return type parameter if isn't void
            var returnType = entryPoint.GetReturnType();
            // A non-void return type adds a disabled Result field. Its sensitivity is looked up
            // under the name Result rather than a declared parameter name.
            if (returnType != typeof(void))
            {
                var model = new ParameterModel
                {
                    Name = RESULT_PARAMETER_NAME,
                    ParameterMode = AutomationParameterMode.ReturnValue,
                    Type = returnType,
                    ValueControl = new TextBoxExtended { IsEnabled = false },
                    IsSensitive = IsParameterSensitive(entryPoint, RESULT_PARAMETER_NAME)
                };

                AutomationParameters.Add(model);
            }
        }

        /// <summary>
        /// Builds a row for a type without a dedicated editor. The type's full name fills the space
        /// left of a right-docked "..." button, which opens ComplexObjectForm for the model.
        /// </summary>
        private void CreateComplexField(ParameterModel model)
        {
            var dock = new DockPanel();
            var openForm = new ButtonExtended
            {
                Content = "...",
                Tag = model,
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 30,
                VerticalAlignment = VerticalAlignment.Stretch,
                IsEnabled = true,
            };
            openForm.Click += OpenEditorButton_Click;
            object tolService = null;
            DockPanel.SetDock(openForm, Dock.Right);
            dock.Children.Add(openForm);
            var typeNameTextBox = new TextBoxExtended
            {
                IsReadOnly = true,
                IsEnabled = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                Text = model.Type.ToString(),
            };
            dock.Children.Add(typeNameTextBox);
            // Only a type with a public parameterless constructor gets an instance, stored in
            // model.Tag as the object the property form edits. Otherwise the row shows Not
            // Supported, the button is disabled, and this method leaves Tag unchanged.
            if (model.Type.GetConstructor(Type.EmptyTypes)!=null)
            {
                tolService = Activator.CreateInstance(model.Type);
                model.Tag = tolService;
                model.ValueControl = dock;
            }
            else
            {
                typeNameTextBox.Text = "Not Supported";
                // Disabling the user control also disables its inner button, since WPF passes
                // IsEnabled down to child elements.
                openForm.IsEnabled = false;
                model.ValueControl = dock;
            }
        }
        #endregion

        #region Event(s)

        private void RunApplication_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; for a window not shown
            // modally it throws.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same conversion check as leaving the field, without moving focus.
            if (e.Key == Key.Enter)
            {
                TextBox_LostFocus(sender, e);
            }
        }

        /// <summary>
        /// Checks that the text converts to the model's type; the converted value itself is
        /// discarded. For an int field, "12" passes and becomes the remembered value. "3.5" or
        /// "abc" throws, so the field reverts to the text it had on focus or at its last passing
        /// check, and an error is shown.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not ITextField textBox)
                return;
            if (textBox.Tag is not ParameterModel model)
                return;

            // Any text is valid for string and SensitiveData, and empty text is accepted without a
            // check.
            if (model.Type == typeof(string) || model.Type == typeof(SensitiveData))
                return;
            var text = textBox.Text;
            if (string.IsNullOrEmpty(text))
                return;
            var type = model.Type;
            try
            {
                // Convert.ChangeType parses with the current culture, so decimal separators follow
                // the user's regional settings.
                _ = Convert.ChangeType(text, type);
                mEditingValue = text;
            }
            catch (Exception exception)
            {
                textBox.Text = mEditingValue;
                MessageBox.Show(this, $"Value '{text}' cannot be converted to type '{type.Name}' for entry '{model.Name}'.", "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not ITextField textBox)
                return;
            if (textBox.Tag is not ParameterModel model)
                return;
            // Records the text at focus for string and numeric fields, so a failed check on
            // leaving can put it back.
            if (model.Type == typeof(string) || model.Type == typeof(int) || model.Type == typeof(float) || model.Type == typeof(double))
            {
                mEditingValue = textBox.Text;
            }
        }
        
        /// <summary>
        /// After the calendar closes, parsable text moves DisplayDate to that date so the calendar
        /// next opens on its month; unparsable text leaves DisplayDate as it was.
        /// </summary>
        private void DatePicker_OnCalendarClosed(object sender, RoutedEventArgs e)
        {
            if (sender is not DatePickerExtended datePicker) return;

            if (DateTime.TryParse(datePicker.Text, out var dateValue))
            {
                datePicker.DisplayDate = dateValue;
            }
        }

        private void OpenEditorButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender is the ButtonExtended itself, because its Click relays with the
                // control as sender. The model comes from the Tag set in CreateComplexField.
                if (sender is not ButtonExtended btn || btn.Tag is not ParameterModel parameter)
                {
                    return;
                }

                var complexObjectForm = new ComplexObjectForm(parameter);
                complexObjectForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                complexObjectForm.ShowDialog();
            }
            catch (Exception exception)
            {
                // Any failure, including one while building the form, is published through the
                // runtime helper service and shown to the user.
                mRobotRuntimeHelperService.PublishException(exception);
                MessageBox.Show(this, exception.Message, "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
