/*
 * Processes a locals section by passing its body to the shared child-syntax helper and returning
 * whatever block that produces, adding no block of its own.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors;

using Syntax = Torrovio.RASL.Syntax.Syntax;

/// <summary>
/// Provides access to the <see cref="LocalsSyntaxProcessor"/> class
/// </summary>
[Service(typeof(ILocalsSyntaxProcessor), SupportedContainers = SupportedContainers.All)]
public class LocalsSyntaxProcessor : BaseSyntaxProcessor<LocalsSyntax>, ILocalsSyntaxProcessor
{
    public LocalsSyntaxProcessor(IMemberService memberService)
        : base(memberService)
    {
    }

    /// <inheritdoc />
    protected internal override IConnectionBlock InternalProcessSyntax(LocalsSyntax syntax)
    {
        // The result is the helper's block for the body as a whole.
        return this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.Body);
    }
}
