/*
 * Lists the parameter types supported for recording and maps each type to a variable type.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.RaltaRix.Design;

public interface IRecordingParameterTypeService
{
    IEnumerable<Type> SupportedTypes { get; }

    IDictionary<Type, Type> TypeToVariableTypeDictionary { get; }
}
