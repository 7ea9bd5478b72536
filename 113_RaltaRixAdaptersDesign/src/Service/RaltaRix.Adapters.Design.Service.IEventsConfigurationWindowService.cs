/*
 * Contract for a window that takes a named adapter's Type-to-string-array dictionaries and returns
 * one dictionary of the same shape.
 */
using System.Collections.Generic;
using System;

namespace RaltaRix.Adapters.Design.Service
{
    public interface IEventsConfigurationWindowService
    {
        Dictionary<Type, string[]> ShowWindow(string adapterName, Dictionary<Type, string[]> controlEventsDictionary, bool isFromAdapter, Dictionary<Type, string[]> adapterEventsDictionary);
    }
}
