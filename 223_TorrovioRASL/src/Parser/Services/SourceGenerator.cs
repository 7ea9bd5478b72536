/*
 * Turns a parsed AutomationSyntax back into source text by returning the tree's ToString; a null
 * tree throws ArgumentNullException with no parameter name.
 */
using System;
using Torrovio.Core;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.Services
{
    [Service(typeof(ISourceGenerator), ServiceType.Singleton, SupportedContainers.All)]
    public class SourceGenerator : ISourceGenerator
    {
        public string GetSource(AutomationSyntax syntax)
        {
            if (syntax == null)
            {
                throw new ArgumentNullException();
            }

            return syntax.ToString();
        }
    }
}
