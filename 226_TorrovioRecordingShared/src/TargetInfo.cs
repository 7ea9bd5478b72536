/*
 * Describes a target seen during recording: its opaque id, the owning application, its value and
 * target types, and the instance itself. The constructor stores these without checking them.
 */
using RaltaRix.Design;
using System;

namespace Torrovio.Recording.Shared
{
    public class TargetInfo
    {
        public TargetInfo(object id, ComponentIdentity applicationId, Type valueType, Type targetType, object targetInstance)
        {
            Id = id;
            ApplicationId = applicationId;
            ValueType = valueType;
            TargetType = targetType;
            TargetInstance = targetInstance;
        }

        public object Id { get; }

        public object TargetInstance { get; }

        /// <summary>
        /// The only settable property, and the constructor leaves it unset.
        /// </summary>
        public ComponentIdentity TargetComponentId { get; set; }

        public ComponentIdentity ApplicationId { get; }

        public Type ValueType { get; }

        public Type TargetType { get; }
    }
}
