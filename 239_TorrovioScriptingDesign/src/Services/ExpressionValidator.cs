/*
 * Checks an expression's source by validating it through the script service under the expression's
 * identity string. When validation succeeds, it commits the validated changes at once, so the
 * script service keeps the new version; the result is the validation outcome.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using RaltaRix.Script.Design.Expression;

namespace Torrovio.Scripting.Design.Services
{
    [Service(typeof(IExpressionValidator), ServiceType.DesignTime)]
    public class ExpressionValidator : IExpressionValidator
    {
        private readonly IScriptService mScriptService;

        public ExpressionValidator(IScriptService scriptService)
        {
            mScriptService = scriptService;
        }

        public bool Validate(ComponentIdentity expressionId, string expressionSource)
        {
            // An empty identity or a blank source is rejected with ArgumentNullException before
            // any validation runs.
            if (ComponentIdentity.IsNullOrEmpty(expressionId))
            {
                throw new ArgumentNullException(nameof(expressionId));
            }

            if (string.IsNullOrWhiteSpace(expressionSource))
            {
                throw new ArgumentNullException(nameof(expressionSource));
            }

            IEnumerable<Torrovio.Scripting.Services.IDiagnosticInfo> diagnosticInfos;
            var isSuccessful = mScriptService.Validate(expressionId.ToString(), expressionSource, out diagnosticInfos, out var refreshable);

            if (isSuccessful)
                mScriptService.CommitValidatedChanges(expressionId.ToString());
            return isSuccessful;
        }
    }
}
