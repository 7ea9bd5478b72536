/*
 * Contract mapping a QueryParameterType value to the corresponding CLR Type.
 */
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Services;

public interface IQueryParameterTypeService
{
    Type GetParameterType(QueryParameterType queryParameterType);
}
