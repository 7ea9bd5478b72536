/*
 * Maps a query parameter kind to the CLR type used for it: String to string and SensitiveData to
 * SensitiveData.
 */
using Torrovio.Design.Models;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(IQueryParameterTypeService), ServiceType.Design, SupportedContainers.Designer | SupportedContainers.Studio)]
public class QueryParameterTypeService : IQueryParameterTypeService
{
    private readonly Dictionary<QueryParameterType, Type> mQueryParameterTypeDictionary = new()
    {
        {QueryParameterType.String, typeof(string)},
        {QueryParameterType.SensitiveData, typeof(SensitiveData)},
    };

    public Type? GetParameterType(QueryParameterType queryParameterType)
    {
        // A value outside the enum, such as one cast from a bad integer, throws.
        if (!Enum.IsDefined(typeof(QueryParameterType), queryParameterType))
        {
            throw new ArgumentException("Invalid query parameter type", nameof(queryParameterType));
        }

        // A defined kind with no entry in the map returns null rather than throwing.
        return !mQueryParameterTypeDictionary.TryGetValue(queryParameterType, out var parameterType) ? null : parameterType;
    }
}
