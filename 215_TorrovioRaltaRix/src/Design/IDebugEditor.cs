/*
 * A named verb that edits an object instance and returns a bool.
 */
using System;

namespace Torrovio.RaltaRix.Design;

public interface IDebugEditor
{
    string Verb { get; }

    bool Edit(Object instance);

}
