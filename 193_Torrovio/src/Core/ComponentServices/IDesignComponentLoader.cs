using System;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Core.ComponentServices
{
    public interface IDesignComponentLoader
    {
        event EventHandler<DesignComponentEventArgs> Initialized;
        IDesignComponent Load(ComponentIdentity designCompId);
        IDesignComponent Load(ComponentIdentity designCompId, bool createTypeInfo);
        IDesignComponent Create(ComponentIdentity designCompId);
        IDesignComponent Create(ComponentIdentity designCompId, bool createTypeInfo);
        void Initialize(IDesignComponent designComp);
    }
}
