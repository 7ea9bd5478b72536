/*
 * Lets a control selector name its owner, map property names to interface types, and choose
 * whether to search all controls.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Design;

public interface ICustomControlSelector
{
    Type GetInterfaceType(string propertyName);

    IComponent Owner
    {
        get;
    }

    bool SearchAllControls
    {
        get;
    }
}
