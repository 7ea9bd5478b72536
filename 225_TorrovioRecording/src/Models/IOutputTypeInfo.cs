/*
 * Common shape for output targets, implemented by both OutputParameterInfo and VariableInfo.
 */
using System;

namespace Torrovio.Recording.Models
{
    public interface IOutputTypeInfo
    {
        string Name { get; }

        string Alias { get; }

        Type Type { get; }
    }
}
