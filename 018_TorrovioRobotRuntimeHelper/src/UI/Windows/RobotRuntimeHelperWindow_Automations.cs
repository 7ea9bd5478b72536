/*
 * Runs automations from the Automations tab. A Play click opens AutomationLaunchWindow, keeps the
 * parameter models it returns in mCurrentAutomationParameters, converts their controls' values
 * into an ordered input array and starts mAutomationWorker with it. On the worker thread the
 * service invokes the automation, while result logging, the window restore and the results dialog
 * are marshalled to the UI thread. The input array, whose output slots start as null, is handed
 * back as the worker result. RunWorkerCompleted then re-enables Play and writes output values into
 * their text fields. All of these steps read mCurrentAutomationParameters, and the IsBusy check in
 * the Play handler keeps it from being replaced mid-run.
 */
#region Using Directives

using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Torrovio.RobotRuntimeHelper.ViewModels;
using Torrovio.RobotRuntimeHelper.UI.Controls;
using Torrovio.RobotRuntimeHelper.Models;
using System.Windows.Controls;

#endregion

namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    public partial class RobotRuntimeHelperWindow
    {
        /// <summary>
        /// Created when the window is constructed; InitializeAutomationControls wires its handlers
        /// before the automation list is shown.
        /// </summary>
        private BackgroundWorker mAutomationWorker = new BackgroundWorker();
        /// <summary>
        /// Parameter models from the last confirmed launch. Positions in this list are paired by
        /// index with the input and output array.
        /// </summary>
        List<ParameterModel> mCurrentAutomationParameters = new List<ParameterModel>();

        /// <summary>
        /// Initialize the background woker for running of the automations.
        /// The background worker DoWork and RunWorkerComplete delegates.
        /// </summary>
        private void InitializeAutomationControls()
        {
            mAutomationWorker.WorkerSupportsCancellation = true;
            mAutomationWorker.WorkerReportsProgress = true;
            mAutomationWorker.DoWork += AutomationWorker_DoWork;
            mAutomationWorker.RunWorkerCompleted += AutomationWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Initialize the Automations Tab with the automations ordered by display name.
        /// </summary>
        private void InitializeAutomationTreeView()
        {
            // Fills the list only once; later selections of the tab return here.
            if (lvAutomations.Items.Count > 0)
                return;

            lvAutomations.Items.Clear();
            foreach (AutomationItemModel automation in mRobotRuntimeHelperService.Automations.OrderBy(a => a.DisplayName))
            {
                mRobotRuntimeHelperService.TraceVerbose("Processing Automator: " + automation.Name);
                lvAutomations.Items.Add(automation);
            }

            lvAutomations.Items.Refresh();
            lvAutomations.SelectedIndex = 0;

            // With no automations, the empty-state control replaces the automation grid.
            if (lvAutomations.Items.Count == 0)
            {
                grdAutomations.Visibility = Visibility.Collapsed;
                CntrlNoAutomations.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the value as text, or the cover text when the value is sensitive.
        /// </summary>
        private string EnsureSafeValue(bool isSensitive, object value)
        {
            // A sensitive value always becomes "HIDDEN", whatever it holds. Otherwise a null value
            // yields null, not an empty string.
            if (isSensitive)
                return SENSITIVE_DATA_VALUE_COVER;

            return value?.ToString();
        }

        /// <summary>
        /// Delegate for backgorund worker RunWorkerCompleted evnet.
        /// Populates the output and inoutUI element based on the returned result.
        /// </summary>
        /// <param name="e"></param>
        private void AutomationCompleted(RunWorkerCompletedEventArgs e)
        {
            AutomationInvokeReturnArgs returnArgs = e.Result as AutomationInvokeReturnArgs;

            if (returnArgs == null || returnArgs.Outputs == null)
                return;

            // Leaves out the last index when any parameter is named "Result". For example, with
            // parameters [a, b, Result] the count is 3 and drops to 2, so only a and b are
            // processed, which matches only when Result comes last.
            int parameterNumber = mCurrentAutomationParameters.Count;
            if (mCurrentAutomationParameters.FirstOrDefault(a => a.Name.Equals("Result")) != null)
                parameterNumber--;

            for (int i = 0; i < parameterNumber; i++)
            {
                string paramName = mCurrentAutomationParameters[i].Name;
                mRobotRuntimeHelperService.TraceVerbose("AutomationCompleted processing parameter: " + paramName);
                string sbOutput = returnArgs.AutomationName + " completed with parameters: ";
                // A null output is traced as "NULL", or as the cover text when the parameter is
                // sensitive.
                if (returnArgs.Outputs[i] == null)
                {
                    string outputValue = EnsureSafeValue(mCurrentAutomationParameters[i].IsSensitive, "NULL");
                    mRobotRuntimeHelperService.TraceVerbose("AutomationCompleted parameter is " + outputValue);
                    sbOutput += (paramName + ": " + outputValue);
                }
                else if (returnArgs.Outputs[i] != null && mCurrentAutomationParameters[i].ParameterMode == AutomationParameterMode.Output)
                {
                    (mCurrentAutomationParameters[i].ValueControl as ITextField).Text = returnArgs.Outputs[i].ToString();
                    // Output-mode values are written to the parameter's text field before logging.
                    // This assumes the ValueControl of an Output parameter is an ITextField.
                    string logValue = EnsureSafeValue(mCurrentAutomationParameters[i].IsSensitive, returnArgs.Outputs[i].ToString());
                    LogAutomationResult("Output: " + mCurrentAutomationParameters[i].Name + ", Value: " + logValue);
                }
                else if (returnArgs.Outputs[i] is string ||
                    returnArgs.Outputs[i] is int ||
                    returnArgs.Outputs[i] is DateTime ||
                    returnArgs.Outputs[i] is bool ||
                    returnArgs.Outputs[i] is float)
                {
                    // Only these common types are traced with their value; any other type is
                    // traced by its type name alone.
                    mRobotRuntimeHelperService.TraceVerbose("AutomationCompleted parameter is a standard type");
                    string outputValue = EnsureSafeValue(mCurrentAutomationParameters[i].IsSensitive, returnArgs.Outputs[i].ToString());
                    sbOutput += (paramName + ": " + outputValue + ", ");
                }
                else
                {
                    mRobotRuntimeHelperService.TraceVerbose("AutomationCompleted parameter is a non-standard type");
                    if (returnArgs.Outputs[i] != null)
                        sbOutput += $"{paramName}: Type of {returnArgs.Outputs[i].GetType()} ";
                }

                // Each parameter gets its own trace line, because sbOutput is rebuilt on every
                // pass.
                mRobotRuntimeHelperService.TraceVerbose(sbOutput);
            }
        }

        /// <summary>
        /// Traces an automation result message.
        /// </summary>
        /// <param name="message"></param>
        private void LogAutomationResult(string message)
        {
            mRobotRuntimeHelperService.TraceVerbose("Automation result message: " + message);
        }

        #region Event Handlers
        /// <summary>
        /// Event handler for the Play button click.
        /// Shows the launch dialog for the selected automation and runs it when confirmed.
        /// </summary>
        private void btnRunAutomation_Click(object sender, RoutedEventArgs e)
        {
            // Only one automation runs at a time, which also keeps mCurrentAutomationParameters
            // stable while the worker reads it.
            if (mAutomationWorker.IsBusy)
            {
                MessageBox.Show(this, "An automation is already in progress.", "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            AutomationItemModel selectedMethod = lvAutomations.SelectedItem as AutomationItemModel;

            if (selectedMethod == null)
            {
                return;
            }

            var launchWindow = new AutomationLaunchWindow(
                this,
                selectedMethod,
                mRobotRuntimeHelperService,
                mServiceProvider);
            var dialogResult = launchWindow.ShowDialog();                       

            // ShowDialog returns a nullable bool, and both null and false count as cancelled.
            if (dialogResult == null || !dialogResult.Value)
                return;

            // The parameters are taken only after the user confirms, so a cancelled dialog leaves
            // the previous run's models in place.
            mCurrentAutomationParameters = launchWindow.AutomationParameters;

            RunAutomation(selectedMethod);
        }

        /// <summary>
        /// Collects the inputs and starts the given automation in the background worker.
        /// </summary>   
        private void RunAutomation(AutomationItemModel automationItem)
        {
            string automationName = automationItem.Name;
            // Thrown before the try block, so this error is not shown in the message box below.
            if (String.IsNullOrEmpty(automationName))
                throw new ArgumentException("Automation name cannot be empty. Please select valid automation in treeview.");

            try
            {
                // Collect & convert inputs.
                mRobotRuntimeHelperService.TraceVerbose("Building Parameter table.");
                // Remembered so that RunWorkerCompleted can scroll the list back to it.
                mInProgressAutomation = automationItem;
                List<object> automationInputParameters = new List<object>();
                foreach (ParameterModel model in mCurrentAutomationParameters)
                {
                    // ReturnValue entries get no slot, and Output entries get a null placeholder.
                    // For example, [in x, out y, return r] yields the inputs [x, null].
                    if (model.ParameterMode == AutomationParameterMode.ReturnValue)
                        continue;

                    if (model.ParameterMode == AutomationParameterMode.Output)
                    {
                        automationInputParameters.Add(null);
                        continue;
                    }

                    PrepareAutomationInputs(automationInputParameters, model);
                }

                // Started the automation worker.
                AutomationInvokeArgs args = new AutomationInvokeArgs(automationName, automationInputParameters.ToArray());
                btnRunAutomation.IsEnabled = false;
                // Play stays disabled until AutomationWorker_RunWorkerCompleted.
                mAutomationWorker.RunWorkerAsync(args);
                LogAutomationResult(automationName + " started...");

                // Minimize RH since automation will start soon.
                WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                LogAutomationResult(ex.Message);
                mRobotRuntimeHelperService.PublishException(ex);
                MessageBox.Show(this, ex.Message, "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Picks a value by control kind, in this order: date picker, then bool selector, then text
        /// field, then the model's Tag. Every branch adds exactly one slot, which keeps the array
        /// aligned with the parameters.
        /// </summary>
        private void PrepareAutomationInputs(List<object> inputs, ParameterModel model)
        {
            object inputObject = null;

            var timePicker = model.ValueControl as DatePickerExtended;
            if (timePicker != null)
            {
                inputObject = timePicker.DisplayDate;
            }
            else
            {
                var boolSelector = model.ValueControl as BoolSelector;
                if (boolSelector != null)
                {
                    inputObject = boolSelector.Value;
                }
                else
                {
                    var textfield = model.ValueControl as ITextField;
                    if (textfield != null)
                    {
                        inputObject = textfield.Text;
                        if (model.Type == typeof(double))
                        {
                            // Parsing uses the current culture, and text that does not parse
                            // becomes zero; for example, "abc" for an int gives 0.
                            inputObject = (double.TryParse(textfield.Text, out double valueDouble)) ? valueDouble : 0.0;
                        }
                        else if (model.Type == typeof(int))
                        {
                            inputObject = (int.TryParse(textfield.Text, out int valueInt)) ? valueInt : 0;
                        }
                        else if (model.Type == typeof(SensitiveData))
                        {
                            // Sensitive text is wrapped as a secure string, and the log line below
                            // still shows only the cover text when the model is marked sensitive.
                            inputObject = new SensitiveData()
                            {
                                Data = (inputObject == null) ? null : inputObject.ToString().ToSecureString()
                            };
                        }
                    }
                    else
                    {
                        if (model.Tag == null)
                        {
                            // A null slot is still added so later inputs keep their positions.
                            // This path returns before logging.
                            inputs.Add(null);
                            return;
                        }

                        inputObject = model.Tag;
                    }
                }
            }

            // Prepared parameter for automation
            inputs.Add(inputObject);

            // Logged the automation input
            LogAutomationResult($"Input: {model.Name}, Value: {EnsureSafeValue(model.IsSensitive, inputObject)} ");
        }

        /// <summary>
        /// Event handler for Automation background worker DoWork event.
        /// </summary>
        private void AutomationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; every control access below goes through
            // Dispatcher.Invoke.
            mRobotRuntimeHelperService.TraceVerbose("RunAutomation - Started execution");
            AutomationInvokeArgs args = e.Argument as AutomationInvokeArgs;

            if (args == null)
                return;

            mRobotRuntimeHelperService.TraceVerbose("RunAutomation - invoking automation");
            try
            {
                // Set before the invocation so RunWorkerCompleted always has the automation name.
                // If a later step throws, Outputs stays null and AutomationCompleted returns
                // without doing anything.
                e.Result = new AutomationInvokeReturnArgs(args.AutomationName, null);
                object[] robotAutomationInputParameters = args.Inputs;

                // Exceptions raised by the automation come back through the out parameter instead
                // of being thrown here.
                object result = mRobotRuntimeHelperService.InvokeAutomation(args.AutomationName, out string executedExitPointName, out Exception exception, robotAutomationInputParameters);

                Dispatcher.Invoke(new Action(() =>
                {
                    if (result != null)
                        LogAutomationResult("Result is: " + EnsureSafeValue(mCurrentAutomationParameters.Last().IsSensitive, result));

                    if (exception != null)
                    {
                        // When an inner exception exists, the full inner exception text is logged
                        // instead of the outer message.
                        if (exception.InnerException == null)
                        {
                            LogAutomationResult(exception.Message);
                        }
                        else {
                            LogAutomationResult(Convert.ToString(exception.InnerException));
                        }
                    }
                }));

                if (robotAutomationInputParameters != null)
                {
                    // Input slot i is paired with parameter i. This holds because ReturnValue
                    // entries received no slot, provided they come after all other parameters.
                    for (int i = 0; i < robotAutomationInputParameters.Length; i++)
                    {
                        ParameterModel model = mCurrentAutomationParameters[i];
                        model.ResultValue = EnsureSafeValue(model.IsSensitive, robotAutomationInputParameters[i]?.ToString());
                    }

                    // The invocation's return value is stored on the ReturnValue model, masked if
                    // that model is sensitive.
                    ParameterModel returnModel = mCurrentAutomationParameters.FirstOrDefault(p => p.ParameterMode == AutomationParameterMode.ReturnValue);
                    if (returnModel != null)
                        returnModel.ResultValue = EnsureSafeValue(returnModel.IsSensitive, result?.ToString());
                }

                // Analyze results
                Dispatcher.Invoke(new Action(() =>
                {
                    // Restores the window that RunAutomation minimized. Invoke is synchronous, so
                    // the worker waits here until the modal results dialog is closed.
                    WindowState = WindowState.Normal;
                    BringIntoView();

                    //Process automation results
                    var resultViewModel = mServiceProvider.GetService<AutomationResultsViewModel>(true);
                    resultViewModel.InitializeDialog(args.AutomationName, mCurrentAutomationParameters, executedExitPointName, exception);

                    AutomationResultsWindow resultsDialog = new AutomationResultsWindow(this, resultViewModel);
                    resultsDialog.ShowDialog();
                }));

                // Outputs are set only after the dialog closes on a successful run; on an
                // exception they stay null.
                mRobotRuntimeHelperService.TraceVerbose("RunAutomation - setting return arguments");
                ((AutomationInvokeReturnArgs)e.Result).Outputs = robotAutomationInputParameters;
                mRobotRuntimeHelperService.TraceVerbose("RunAutomation - completed execution");
            }
            catch (Exception ex)
            {
                mRobotRuntimeHelperService.TraceVerbose(ex.Message);
                mRobotRuntimeHelperService.PublishException(ex);
                // The worker's exception is shown on the UI thread, and the window is restored so
                // the message is visible.
                Dispatcher.Invoke(new Action(() =>
                {
                    WindowState = WindowState.Normal;
                    MessageBox.Show(this, ex.Message, "Torrovio Robot Runtime Helper", MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
        }

        /// <summary>
        /// Event handler for Automation background worker RunWorkerCompleted event.
        /// </summary>
        private void AutomationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AutomationInvokeReturnArgs args = e.Result as AutomationInvokeReturnArgs;

            // Play is re-enabled before any check, so it comes back even after an error or
            // cancellation.
            btnRunAutomation.IsEnabled = true;
            try
            {
                // Errors, cancellations and missing results skip output processing, but the
                // finally block still logs completion.
                if (e.Error != null || e.Result == null || e.Cancelled)
                    return;

                // Setting focus back to the automation list.
                lvAutomations.ScrollIntoView(mInProgressAutomation);
                AutomationCompleted(e);
            }
            catch (Exception ex)
            {
                LogAutomationResult(ex.Message);
                mRobotRuntimeHelperService.PublishException(ex);
            }
            finally
            {
                mRobotRuntimeHelperService.TraceVerbose("AutomationCompleted completed execution");
                LogAutomationResult(args.AutomationName + " completed.");
            }
        }
        #endregion
    }
}
