/*
 * Defines an exception for a missing key that records the key's name and its clone context id.
 */
using Torrovio.Exceptions;
using RaltaRix.Design;
using System.Collections.Generic;

namespace RaltaRix.Automation
{
    public class KeyNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// The message-only form stores an empty key name and ComponentIdentity.Empty.
        /// </summary>
        public KeyNotFoundException(string message) : this(message, "", ComponentIdentity.Empty) { }
        public KeyNotFoundException(string message, string keyName, ComponentIdentity cloneContextId) : base(message)
        {
            KeyName = keyName;
            CloneContextId = cloneContextId;
        }

        public string KeyName { get; private set; }

        public ComponentIdentity CloneContextId { get; private set; }
    }
}
