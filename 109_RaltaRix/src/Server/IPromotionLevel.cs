/*
 * A promotion level: a Guid key, a name and an integer order.
 */
using System;

namespace RaltaRix.Server
{
    public interface IPromotionLevel
    {
        Guid LevelKey { get; }
        string LevelName { get; }
        int LevelOrder { get; }
    }
}
