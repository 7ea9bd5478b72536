/*
 * Receives a service provider through Initialize.
 */
using System;

namespace RaltaRix.Runtime
{
    public interface IServiceConsumer
    {
        void Initialize(IServiceProvider serviceProvider);
    }
}
