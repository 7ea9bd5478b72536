/*
 * Declares turning an expression and its query condition models into code, returned as a string.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface IConditionalExpressionCodeProvider
{
    string GetConvertedCode(string expression, IEnumerable<BaseQueryConditionModel> conditions);
}
