/*
 * Flags saying when a designer verb applies; Always combines both bits.
 */
using System;

namespace Torrovio.RaltaRix.Design;

[Flags]
public enum DesignerVerbScope
{
    DesignTime = 1,
    Debug = 2,
    Always = DesignTime | Debug
}
