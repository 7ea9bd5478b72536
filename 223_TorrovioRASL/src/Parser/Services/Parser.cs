/*
 * Turns automation script text into an AutomationSyntax root. The injected tokenizer splits the
 * text, and the syntax factory builds the top-level syntax list from those tokens with
 * AutomationSyntax as the target type. Each resulting part is then appended to a new root in
 * order. Any exception along the way is logged under the RASL category, then either rethrown or
 * turned into a null result depending on throwOnError.
 */
using System;
using System.Linq;
using Torrovio.Core;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.Services
{
    [Service(typeof(IParser), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio | SupportedContainers.Server | SupportedContainers.Designer)]
    public class Parser : IParser
    {
        private readonly ITokenizer mTokenizer;
        private readonly ISyntaxFactory mSyntaxFactory;
        private readonly ILogger mLogger;

        private AutomationSyntax mAutomationSyntax;
        private TokenBlock mTokens;

        public Parser(ITokenizer tokenizer, ISyntaxFactory syntaxFactory, ILogger logger)
        {
            mTokenizer = tokenizer;
            mSyntaxFactory = syntaxFactory;
            mLogger = logger;
        }

        public AutomationSyntax Parse(string text, bool throwOnError = true)
        {
            try
            {
                var tokens = mTokenizer.Tokenize(text);
                // Text that yields no tokens, for example empty text, gives null rather than an
                // empty root.
                if (!tokens.Any())
                    return null;

                var automationSyntax = new AutomationSyntax();
                var items = mSyntaxFactory.CreateSyntaxList(tokens, typeof(AutomationSyntax));
                foreach (var item in items)
                {
                    automationSyntax.SyntaxParts.Add(item);
                }

                return automationSyntax;
            }
            catch (Exception e)
            {
                mLogger.LogError<Parser>(RuntimeLoggerConsts.RASL, e, "An error occurred while parsing automation text.");
                if (throwOnError)
                {
                    // A bare throw keeps the original stack trace; with throwOnError false,
                    // control falls through to the final null return.
                    throw;
                }
            }
            return null;
        }
    }
}
