/*
 * Base for operators that compare exceptions. It supports any type assignable to Exception and
 * generates no code expression. GetExceptionType lets subclasses accept either an exception object
 * or a type name, and it resolves the name through the injected type resolution service.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Design.Models;
#nullable enable

namespace Torrovio.Design.CompareOperators
{    public abstract class BaseExceptionCompareOperator : BaseCompareOperator
    {
        private readonly ITypeResolutionService mTypeResolutionService;

        protected BaseExceptionCompareOperator(ITypeResolutionService typeResolutionService)
        {
            mTypeResolutionService = typeResolutionService;
        }

        public override bool SupportsType(System.Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return typeof(Exception).IsAssignableFrom(type);
        }

        public override string GetCodeExpression(ICompareCodeOperand leftOperand, ICompareCodeOperand rightOperand, CompareOptions compareOptions = CompareOptions.None)
        {
            return string.Empty;
        }

        protected internal System.Type GetExceptionType(object value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            var valueType = value.GetType();
            // A value that is not an exception, such as a type-name string, is resolved by its
            // text without throwing, so the result is null when no type is found.
            if (!SupportsType(valueType))
            {
                valueType = mTypeResolutionService.GetType(value.ToString()!, false)!;
            }

            return valueType;
        }
    }
}
