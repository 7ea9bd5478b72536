/*
 * Defines key-related exceptions that record the clone context id and the key involved.
 * KeyNotExecutedException, DuplicateKeyException and NotRegisteredException add no members of
 * their own; they differ only in type, so handlers can catch each case separately.
 */
using Torrovio.Exceptions;
using RaltaRix.Design;
using System;

namespace RaltaRix.Automation
{
    public class KeyException : BaseApplicationException
    {
        /// <summary>
        /// The message-only form stores ComponentIdentity.Empty as the context and null as the key.
        /// </summary>
        public KeyException(string message) : this(message, ComponentIdentity.Empty, null) { }
        public KeyException(string message, ComponentIdentity cloneContextId, Object key) : base(message)
        {
            CloneContextId = cloneContextId;
            Key = key;
        }

        public Object Key { get; private set; }

        public ComponentIdentity CloneContextId { get; private set; }
    }

    public class KeyNotExecutedException : KeyException
    {
        public KeyNotExecutedException(string message) : base(message) { }
        public KeyNotExecutedException(string message, ComponentIdentity cloneContextId, Object key) : base(message, cloneContextId, key) { }
    }

    public class DuplicateKeyException : KeyException
    {
        public DuplicateKeyException(string message) : base(message) { }
        public DuplicateKeyException(string message, ComponentIdentity cloneContextId, Object key) : base(message, cloneContextId, key) { }
    }

    public class NotRegisteredException : KeyException
    {
        public NotRegisteredException(string message) : base(message) { }
        public NotRegisteredException(string message, ComponentIdentity cloneContextId, Object key) : base(message, cloneContextId, key) { }
    }
}
