/*
 * Declares loading a design component by id into a given service container, and unloading a
 * component passed back in.
 */
using System.ComponentModel.Design;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IDesignerStackLoader
{
    IDesignComponent Load(IServiceContainer serviceContainer, string id);
    void Unload(IDesignComponent designComponent);
}
