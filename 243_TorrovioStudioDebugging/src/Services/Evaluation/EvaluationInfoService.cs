/*
 * Turns a fitting's evaluation state and value into display text. GetValueText builds the value
 * text, and GetEvaluationInfo adds details. In the Evaluated state the details combine the enum
 * description of the fitting type, the member name and the value text; in every other state the
 * details repeat the value text.
 */
using Torrovio.Core.Services;
using RaltaRix.Automation.Design.Debugging;
using Torrovio.RaltaRix;
using System;

namespace Torrovio.Studio.Debugging.Services.Evaluation
{
    /// <summary>
    /// IEvaluationInfoService implementation.
    /// </summary>
    [Service(typeof(IEvaluationInfoService))]
    public class EvaluationInfoService : IEvaluationInfoService
    {
        #region Member Variables

        private readonly IEnumService mEnumService;

        #endregion

        #region Constructors

        public EvaluationInfoService(IEnumService enumService)
        {
            mEnumService = enumService;
        }

        #endregion

        #region IEvaluationDataService implementation

        /// <summary>
        /// Gets the evaluation info for the specified fitting and value.
        /// </summary>
        /// <param name="evalState">Evaluation state of the fitting.</param>
        /// <param name="value">Evaluation value.</param>
        /// <param name="fitting">Fitting to get the details for.</param>
        /// <param name="valueText">Output parameter for the text to display for the value.</param>
        /// <param name="details">Output parameter for the additional details for the fitting.</param>
        public void GetEvaluationInfo(EvaluationState evalState, object value, IEvaluationFitting fitting, out string valueText, out string details)
        {
            // Throws before either out parameter is assigned.
            if (fitting == null)
            {
                throw new ArgumentNullException(nameof(fitting));
            }

            // Get the text to display for the value
            valueText = GetValueText(evalState, value);

            // Get more detailed information for the fitting
            if (evalState == EvaluationState.Evaluated)
            {
                // A null description becomes an empty string. For example, description D, member
                // Total and value 5 give "D: Total" followed by a line break and "Value: 5".
                details = mEnumService.GetDescription(fitting.EvaluationFittingType) ?? "";

                // For messages show the event & expression since they are much longer than the value itself
                // (the fitting types built hold no message type: every fitting shows its member name)
                {
                    // This block always runs, so every evaluated fitting's details include its
                    // member name.
                    details += ": " + fitting.EvaluationMemberName;
                }

                details += "\r\nValue: " + valueText;
            }
            // Otherwise the details will be the value text displayed in results
            else
            {
                // In the non-evaluated states the details equal the value text, for example "[Not
                // Matched]".
                details = valueText;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the evaluation value as decorated text (such as adding quotes).
        /// </summary>
        /// <param name="evalState">Evaluation state of the fitting.</param>
        /// <param name="value">Evaluation value.</param>
        private string GetValueText(EvaluationState evalState, object value)
        {
            // ControlNotCreated is checked before the value, so any value passed alongside that
            // state is ignored.
            if (evalState == EvaluationState.ControlNotCreated)
            {
                return "[Not Matched]";
            }

            if (value == null)
            {
                return "[Null]";
            }

            string valueText;
            // TypeDescriptor.GetConverter is preferred so types with a registered string converter
            // display through it. Otherwise the text falls back to ToString.
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(value);
            if (converter != null && converter.CanConvertTo(typeof(string)))
            {
                valueText = converter.ConvertToString(value);
            }
            else
            {
                valueText = value.ToString();
            }

            // Empty text is marked and whitespace gets quotes
            if (valueText == string.Empty)
            {
                // The empty check must precede the whitespace check, because IsNullOrWhiteSpace is
                // also true for an empty string. For example, "" gives "[Empty]", while two spaces
                // are shown wrapped in quotes so they stay visible. A null conversion result also
                // reaches the quoting branch and becomes a pair of quotes.
                return "[Empty]";
            }
            if (string.IsNullOrWhiteSpace(valueText))
            {
                return "\"" + valueText + "\"";
            }
            return valueText;
        }
        #endregion
    }
}
