/*
 * Maps the parameter types a recording supports to the variable control types that hold them,
 * building the table once on Initialize. The variable types, and the SensitiveData key type, are
 * looked up by assembly-qualified name through the type resolution service. Both public properties
 * read the table, so Initialize must have run first, and each property returns a new copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Recording.Services;

[Service(typeof(IRecordingParameterTypeService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Recording)]
public class RecordingParameterTypeService : IRecordingParameterTypeService, IStartupInitialization
{
    private readonly ITypeResolutionService mTypeResolutionService;

    private Dictionary<Type, Type> mTypeToVariableTypeDictionary;
    
    public RecordingParameterTypeService(ITypeResolutionService typeResolutionService)
    {
        mTypeResolutionService = typeResolutionService;
    }
    
    public void Initialize()
    {
        // A repeat call keeps the first table, because a non-null dictionary means initialization
        // already happened.
        if (mTypeToVariableTypeDictionary != null) return;
        
        // The five CLR primitives map directly, while the SensitiveData type is itself resolved by
        // name like the variable types.
        mTypeToVariableTypeDictionary = new Dictionary<Type, Type>
        {
            { typeof(string), mTypeResolutionService.GetType("Torrovio.Controls.Variables.StringVariable, Torrovio.Controls") },
            { typeof(bool), mTypeResolutionService.GetType("Torrovio.Controls.Variables.BooleanVariable, Torrovio.Controls") },
            { typeof(int), mTypeResolutionService.GetType("Torrovio.Controls.Variables.IntegerVariable, Torrovio.Controls") },
            { typeof(double), mTypeResolutionService.GetType("Torrovio.Controls.Variables.DoubleVariable, Torrovio.Controls") },
            { typeof(DateTime), mTypeResolutionService.GetType("Torrovio.Controls.Variables.DateTimeVariable, Torrovio.Controls") },
            { mTypeResolutionService.GetType("Torrovio.RaltaRix.SensitiveData, Torrovio.RaltaRix"), mTypeResolutionService.GetType("Torrovio.Controls.Variables.SensitiveVariable, Torrovio.Controls") },
        };
    }

    /// <summary>
    /// Each access builds a new list or dictionary, so a caller's changes never reach the stored
    /// table.
    /// </summary>
    public IEnumerable<Type> SupportedTypes => mTypeToVariableTypeDictionary.Keys.ToList();
    public IDictionary<Type, Type> TypeToVariableTypeDictionary => mTypeToVariableTypeDictionary.ToDictionary(item => item.Key, item => item.Value);
}
