using System.Linq;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Specifies the stages in the process of loading an object from its source.
    /// </summary>
    public enum ReadyState
    {
        /// <summary>
        /// The object has not been initialized. 
        /// </summary>
        Uninitialized,

        /// <summary>
        /// The object is initialized. 
        /// </summary>
        Loading,

        /// <summary>
        /// The object has finished loading.
        /// </summary>
        Loaded,

        /// <summary>
        /// The object has disabled user input.
        /// </summary>
        Interactive,

        /// <summary>
        /// The object has completely loaded.
        /// </summary>
        Complete,
    }
}
