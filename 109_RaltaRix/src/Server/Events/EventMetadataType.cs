/*
 * Serializable kinds of metadata an event can carry. Each member has a Description attribute
 * stating how its values are treated, which readers of that attribute can show as text.
 */
using System;

namespace RaltaRix.Server.Events
{
    [Serializable]
    public enum EventMetadataType
    {
        [System.ComponentModel.Description("Attribute is descriptive information, treated as string")]
        Attribute               = 1,

        [System.ComponentModel.Description("Dimension is an indexed item, treated as string, referenced by key")]
        Dimension               = 2,

        [System.ComponentModel.Description("Fact is a numeric value, a measured quantity, treated as float")]
        Fact                    = 3,

        [System.ComponentModel.Description("Metadata is information on event, not stored with collected event data")]
        Metadata                = 4,

        /// <summary>
        /// All is 256, far outside the 1 to 4 range of the real kinds, so a filter value can never
        /// be mistaken for one of them.
        /// </summary>
        [System.ComponentModel.Description("All is a summary metadata type used for filtering operations")]
        All                     = 256,
    }
}
