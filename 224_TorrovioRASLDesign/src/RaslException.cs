/*
 * Exception for RASL design errors; the two-argument form also records the syntax node involved,
 * while the message-only form leaves Syntax null.
 */
using Torrovio.RASL.Syntax;
using System;

namespace Torrovio.RASL.Design {
    public class RaslException : ApplicationException {
        #region Constructors

        public RaslException(string message) : base(message) {

        }

        public RaslException(string message, Syntax.Syntax syntax) : base(message) {
            this.Syntax = syntax;
        }

        #endregion

        #region Members

        public Syntax.Syntax Syntax { get; }

        #endregion
    }
}
