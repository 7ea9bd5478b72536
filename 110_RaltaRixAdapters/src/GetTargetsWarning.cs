/*
 * Holds a warning message together with an optional collection of designer verbs. The
 * parameterless constructor produces an empty message and null verbs, and both values remain
 * settable afterwards.
 */
using System;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters
{
    public class GetTargetsWarning
    {
        #region Constructors
        public GetTargetsWarning() : this(String.Empty, null)
        {
        }

        public GetTargetsWarning(string message) : this(message, null)
        {
        }

        /// <summary>
        /// The shorter constructors pass null for verbs, so consumers must allow Verbs to be null.
        /// </summary>
        public GetTargetsWarning(string message, DesignerVerbCollection verbs)
        {
            mMessage = message;
            mVerbs = verbs;
        }
        #endregion

        #region propertys
        public string Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }

        public DesignerVerbCollection Verbs
        {
            get { return mVerbs; }
            set { mVerbs = value; }
        }
        #endregion

        #region data members
        private string mMessage;
        private DesignerVerbCollection mVerbs;
        #endregion

    }
}
