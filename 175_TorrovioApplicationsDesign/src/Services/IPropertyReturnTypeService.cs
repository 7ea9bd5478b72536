/*
 * Contract mapping a PropertyReturnType value to the CLR Type it represents.
 */
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Services;

public interface IPropertyReturnTypeService
{
    Type GetReturnType(PropertyReturnType propertyReturnType);
}
