/*
 * Declares a callback that receives a component after it is created.
 */
using System.ComponentModel;

namespace Torrovio.Design.Services;

public interface IToolboxComponentCreatorCallback
{
    void OnComponentCreated(IComponent component);
}
