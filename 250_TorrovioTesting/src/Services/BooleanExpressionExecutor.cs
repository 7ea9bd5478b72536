/*
 * Evaluates a boolean expression string that takes no parameters. Dynamic LINQ parses it into a
 * lambda with no parameters, which is compiled and invoked, and the boxed result is converted to
 * bool.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Torrovio.RaltaRix;
using Torrovio.Design.Services;

namespace Torrovio.Testing.Services
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(IBooleanExpressionExecutor), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Designer | SupportedContainers.Studio)]
    public class BooleanExpressionExecutor : IBooleanExpressionExecutor
    {
        public bool Evaluate(string expression, out string message)
        {
            message = string.Empty;
            // Parse errors throw, for example ParseException, instead of setting message.
            // ExpresssionEvaluationService.Evaluate catches them.
            var e = DynamicExpressionParser.ParseLambda(new ParameterExpression[0], null, expression);
            var result = e?.Compile()?.DynamicInvoke();
           
            // A null lambda, a null delegate or an expression that yields null all end here as
            // false with a message. On success message stays empty.
            if(result==null)
            {
                message = "UnKnown Error : Failed to evaluate the expression";
                return false;
            }

            return Convert.ToBoolean(result);
        }
    }
}
