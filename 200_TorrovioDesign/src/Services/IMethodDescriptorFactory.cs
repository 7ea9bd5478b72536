/*
 * Declares building an IMethodDescriptor from a reflected MethodInfo, with flags for out
 * parameters and the result, and optional attribute lists keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

public interface IMethodDescriptorFactory
{
    IMethodDescriptor GetDescriptor(MethodInfo methodInfo, bool includeOutParams, bool includeResult, Dictionary<string, List<Attribute>> parameterAttributes = null);
}
