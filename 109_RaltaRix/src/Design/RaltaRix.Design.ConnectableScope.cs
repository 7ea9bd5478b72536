using System;

namespace RaltaRix.Design;

[Flags()]
public enum ConnectableScope
{
    Local = 1,
    Global = 2
}
