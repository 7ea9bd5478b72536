namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs
{
    /// <summary>
    /// Communicates the "Blocking" status of a dialog to a client. A dialog can be blocking or not
    /// blocking (ie, web decides it would possibly like to pop up a modeless window
    /// that gets automatically dismissed in a few seconds).
    /// </summary>
    /// Currently not setting or retrieving this value. Information comes indirectly from the
    /// TargetCreated setting on whether dialog popped up (blocking) or not 
    public enum BlockingStatus
    {
        /// <summary>
        /// Dialog is blocking.
        /// </summary>
        /// Don't use the word modal to avoid confusion with browser modal dialogs.
        Blocking,
        
        /// <summary>
        /// Dialog is not blocking. Web application can proceed before user finishes interactoin
        /// with the dialog. Used for toast-type popups. 
        /// </summary>
        NotBlocking,

        /// <summary>
        /// Don't know. We currently can't tell if a dialog is blocking, unless the
        /// setting comes from the TargetCreated event 
        /// </summary>
        Unknown
    }
}
