using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using RaltaRix.Serialization.Wrappers;
using Torrovio.Shared;
using System;

namespace Torrovio.Core.ComponentServices
{
    public interface IDesignComponentCreator
    {
        IDesignComponent CreateDesignComponent(ComponentIdentity designCompId);
        IDesignComponent CreateDesignComponent(ComponentIdentity designCompId, bool createTypeInfo);
    }
}
