/*
 * Serves literal syntax as a value source rather than a block: processing creates nothing, and
 * GetLiteralValue hands back the literal's stored value.
 */
using System;
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors;

using Syntax = Torrovio.RASL.Syntax.Syntax;

/// <summary>
/// Provides access to the <see cref="LiteralSyntaxProcessor"/> class
/// </summary>
[Service(typeof(ILiteralSyntaxProcessor), SupportedContainers = SupportedContainers.All)]
[Service(typeof(ILiteralValueSyntaxProcessor), SupportedContainers = SupportedContainers.All)]
public class LiteralSyntaxProcessor : BaseSyntaxProcessor<LiteralSyntax>, ILiteralSyntaxProcessor, ILiteralValueSyntaxProcessor
{
    public LiteralSyntaxProcessor(IMemberService memberService)
        : base(memberService)
    {
    }

    /// <inheritdoc />
    protected internal override IConnectionBlock InternalProcessSyntax(LiteralSyntax syntax)
    {
        // Literals produce no designer block, so callers receive null here and read the value
        // instead.
        return null;
    }

    /// <inheritdoc />
    public object GetLiteralValue(Syntax syntax)
    {
        // A null argument throws ArgumentNullException, and a syntax of any other kind fails at
        // the cast below with InvalidCastException.
        if (syntax == null)
        {
            throw new ArgumentNullException("syntax");
        }

        LiteralSyntax literalSyntax = (LiteralSyntax) syntax;

        return literalSyntax.Value;
    }
}
