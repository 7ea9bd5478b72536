/*
 * Turns a design automation document into RASL syntax. An ISyntaxCreationSession from the DI
 * provider builds the main syntax. A locals block built from the document's automator is then
 * appended after a new line when the locals creator returns one. The two-argument overload hands
 * the session back to the caller, and the single-argument overload discards it.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;
using System;

namespace Torrovio.RASL.Design.Services;

/// <summary>
/// object used to create a <see cref="AutomationSyntax"/> for a given <see cref="IDesignAutomationDocument"/>.
/// </summary>
[ServiceAttribute(typeof(IAutomationSyntaxCreator), ServiceType.Singleton)]
public class AutomationSyntaxCreator : IAutomationSyntaxCreator
{
    private readonly IDIProvider mDIProvider;
    private readonly ILocalsSyntaxCreator mLocalsSyntaxCreator;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationSyntaxCreator"/> class with the passed in parameters.
    /// </summary>
    /// <param name="diProvider">Object used to create instances of types.</param>
    /// <param name="localsSyntaxCreator">Object used to create <see cref="LocalsSyntax"/> objects.</param>
    public AutomationSyntaxCreator(IDIProvider diProvider, ILocalsSyntaxCreator localsSyntaxCreator)
    {
        mDIProvider = diProvider;
        mLocalsSyntaxCreator = localsSyntaxCreator;
    }

    /// <inheritdoc />
    public AutomationSyntax CreateSyntax(IDesignAutomationDocument automationDocument)
    {
        return CreateSyntax(automationDocument, out _);
    }

    /// <inheritdoc />
    public AutomationSyntax CreateSyntax(IDesignAutomationDocument automationDocument, out ISyntaxCreationSession session)
    {
        if (automationDocument == null)
        {
            throw new ArgumentNullException(nameof(automationDocument));
        }

        session = mDIProvider.GetInstance<ISyntaxCreationSession>();
        AutomationSyntax syntax = session.CreateSyntax(automationDocument);

        LocalsSyntax locals = mLocalsSyntaxCreator.Create(automationDocument.Automator);
        // When the locals creator returns null, nothing is appended, not even the separating new
        // line.
        if (locals != null)
        {
            syntax.SyntaxParts.AddNewLine();
            syntax.SyntaxParts.Add(locals);
        }

        return syntax;
    }
}
