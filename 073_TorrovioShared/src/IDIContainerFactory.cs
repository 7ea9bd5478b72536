/*
 * Contract for creating a plain or a scoped container. Each can be given an outer
 * IServiceProvider, which defaults to null.
 */
using System;

namespace Torrovio.Shared
{
    public interface IDIContainerFactory
    {
        IDIContainer CreateContainer(IServiceProvider serviceProvider = null);
        IDIScopedContainer CreateScopedContainer(IServiceProvider serviceProvider = null);
    }
}
