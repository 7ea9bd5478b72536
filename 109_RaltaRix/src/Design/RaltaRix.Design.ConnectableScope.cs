/*
 * Flag values for where a component can connect: Local, Global, both (3) or None.
 */
using System;

namespace RaltaRix.Design;

[Flags()]
public enum ConnectableScope
{
    /// <summary>
    /// No scope: the component is not connectable.
    /// </summary>
    None = 0,
    Local = 1,
    Global = 2
}
