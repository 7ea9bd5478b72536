namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   A service for getting and setting the associated settings for the 
    ///   <see cref="InterrogationForm"/>.
    /// </summary>
    public interface IInterrogationFormSettingsService {
        /// <summary>
        ///   Returns key information about the form.
        /// </summary>
        FormInformation GetFormInformation();

        /// <summary>
        ///   Sets the form information from the provided <see cref="FormInformation"/>.
        /// </summary>
        /// <param name="formInfo"> The <see cref="FormInformation"/> containing the 
        ///   form setup details to set.
        /// </param>
        void SetFormInformation(FormInformation formInfo);
    }
}
