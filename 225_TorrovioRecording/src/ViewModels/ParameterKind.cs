namespace Torrovio.Recording.ViewModels
{
    /// <summary>
    /// Specifies the kind of parameter (input or output) for a control access.
    /// </summary>
    public enum ParameterKind
    {
        /// <summary>
        /// The parameter is uninitialized.
        /// </summary>
        None,

        /// <summary>
        /// The parameter is an input parameter.
        /// </summary>
        Input,

        /// <summary>
        /// The parameter is an output parameter.
        /// </summary>
        Output,

        /// <summary>
        /// The parameter is a variable.
        /// </summary>
        Variable
    }
}
