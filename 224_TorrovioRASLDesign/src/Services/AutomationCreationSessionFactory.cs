/*
 * Builds automation creation sessions. Create rejects a null syntax or designer, then asks the DI
 * provider for a new IAutomationCreationSession. It initializes that session through
 * IAutomationCreationSessionInitialize before returning it, so callers always get a session
 * already bound to its syntax and designer.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation.Design.Services;
using System;

namespace Torrovio.RASL.Design.Services;

/// <summary>
/// Creates instances of <see cref="IAutomationCreationSession"/>.
/// </summary>
[ServiceAttribute(typeof(IAutomationCreationSessionFactory), ServiceType.Singleton)]
public class AutomationCreationSessionFactory : IAutomationCreationSessionFactory
{
    /// <summary>
    /// Every session is resolved from this provider. The cast that follows assumes the registered
    /// implementation also supports IAutomationCreationSessionInitialize.
    /// </summary>
    private readonly IDIProvider mDIProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationCreationSessionFactory"/> class with the specified parameters.
    /// </summary>
    /// <param name="diProvider">Object used to create instances of types.</param>
    public AutomationCreationSessionFactory(IDIProvider diProvider)
    {
        mDIProvider = diProvider;
    }

    /// <inheritdoc />
    public IAutomationCreationSession Create(AutomationSyntax automationSyntax, IAutomationDesigner automationDesigner)
    {
        if (automationSyntax == null)
        {
            throw new ArgumentNullException(nameof(automationSyntax));
        }

        if (automationDesigner == null)
        {
            throw new ArgumentNullException(nameof(automationDesigner));
        }

        IAutomationCreationSession session = mDIProvider.GetInstance<IAutomationCreationSession>();
        ((IAutomationCreationSessionInitialize)session).Initialize(automationSyntax, automationDesigner);

        return session;
    }
}
