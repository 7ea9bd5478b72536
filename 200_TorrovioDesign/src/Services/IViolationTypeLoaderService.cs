/*
 * Declares violation type settings: the full model, lookups by code for type, severity and custom
 * values, severity updates, saving, and a flag for using defaults.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface IViolationTypeLoaderService
{
    IEnumerable<ViolationTypeModel> GetModel();
    ViolationTypeModel GetViolationType(string code);
    ViolationSeverity GetSeverity(string code);
    void SetSeverity(string code, ViolationSeverity severity);
    /// <summary>
    /// Follows the Try pattern: the bool says whether a value was found, and the value comes back
    /// through the out parameter.
    /// </summary>
    bool TryGetCustomValue(string code, string propertyName, out object value);
    void Save(IEnumerable<ViolationTypeModel> violationTypes);
    bool UseDefaultViolationTypes { get; set; }
}
