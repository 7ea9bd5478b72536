/*
 * Snapshot of a control target together with the value accessed on it and when that access
 * happened.
 */
using System;
using Torrovio.Recording.Shared;

namespace Torrovio.Recording.Models
{
    public class TargetDataInfo : TargetInfo
    {
        /// <summary>
        /// Copies the identity fields from targetInfo into the base; a null targetInfo fails here
        /// with NullReferenceException.
        /// </summary>
        public TargetDataInfo(TargetInfo targetInfo, object value)
        : base(targetInfo.Id, targetInfo.ApplicationId, targetInfo.ValueType, targetInfo.TargetType, targetInfo.TargetInstance) 
        {
            Value = value;
            // Local time from DateTime.Now, stamped at construction and changeable later through
            // the setter.
            LastTimeAccessed = DateTime.Now;
        }
        
        public DateTime LastTimeAccessed { get; set; }

        public object Value { get; set; }
    }
}
