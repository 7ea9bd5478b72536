/*
 * Serializable sources of event metadata. The values are explicit and not in declaration order,
 * and All sits at 256.
 */
using System;

namespace RaltaRix.Server.Events
{
    [Serializable]
    public enum EventMetadataOrigin
    {
        System                  = 1,
        
        Adapter                 = 2,
        
        Custom                  = 3,
        
        /// <summary>
        /// HighLevel is 5 while Process, declared after it, is 4; stored or compared values depend
        /// on these numbers, not on member order.
        /// </summary>
        HighLevel               = 5,

        Process                 = 4,

        All                    = 256,
    }
}
