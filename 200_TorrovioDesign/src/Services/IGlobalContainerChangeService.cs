/*
 * Declares component creation against an IDesignerHost given to Initialize, either from a
 * ToolboxItem or from a type and a name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace Torrovio.Design.Services;

public interface IGlobalContainerChangeService
{
    void Initialize(IDesignerHost host);
    IComponent CreateComponent(ToolboxItem toolboxItem);
    IComponent CreateComponent(Type type, string name);
}
