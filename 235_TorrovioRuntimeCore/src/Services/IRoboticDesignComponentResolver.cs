/*
 * Contract returning robotic design components from the OS design namespace.
 */
using OS = global::RaltaRix;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    public interface IRoboticDesignComponentResolver
    {
        IEnumerable<OS.Design.IDesignComponent> GetRoboticDesignComponents();
    }
}
