/*
 * Declares an exception type whose only constructor takes both a message and the underlying cause.
 */
using System;
using Newtonsoft.Json;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Web.Universal.Dialogs {
    #region Exceptions
    public class DialogCreationException : Exception {
        /// <summary>
        /// Passing inner to the base constructor keeps the cause available through InnerException.
        /// </summary>
        public DialogCreationException(string message, Exception inner) : base(message, inner) { }
    }
    #endregion
}
