namespace Torrovio.RaltaRix.Models
{
    /// <summary>
    /// Model class for validation of user input.
    /// </summary>
    public class InputValidationResultModel
    {
        /// <summary>
        /// Returned by the validationCallback given to ITextInputWindowService.ShowInputWindow.
        /// </summary>
        public bool Result { get; set; }

        public string Message { get; set; }
    }
}
