/*
 * Produces the locals section of RASL syntax for an automator. Create asks the syntax creation
 * helper for the local variables. For each one it emits a constructor-style declaration, named by
 * its encoded RASL name and typed by its component type, and gives it an Id assignment. The
 * property syntax helper then adds the property values.
 */
using System;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Core.ComponentServices;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.Services;

[Service(typeof(ILocalsSyntaxCreator),ServiceType.ServiceProvider, SupportedContainers.Automation | SupportedContainers.Controls)]
public class LocalsSyntaxCreator : ILocalsSyntaxCreator
{
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IComponentPropertySyntaxHelper mComponentPropertySyntaxHelper;
    private readonly ISyntaxCreationHelper mSyntaxCreationHelper;

    public LocalsSyntaxCreator(IComponentInfoService componentInfoService,
        IComponentPropertySyntaxHelper componentPropertySyntaxHelper,
        ISyntaxCreationHelper syntaxCreationHelper)
    {
        mComponentInfoService = componentInfoService;
        mComponentPropertySyntaxHelper = componentPropertySyntaxHelper;
        mSyntaxCreationHelper = syntaxCreationHelper;
    }
    
    public LocalsSyntax Create(IAutomator automator)
    {
        if (automator == null) 
            throw new ArgumentNullException(nameof(automator));

        // Stays null until the first local is seen, so an automator with no locals yields null
        // rather than an empty section.
        LocalsSyntax localVariableSyntax = null;

        var localVariables = mSyntaxCreationHelper.GetLocals(automator);
        foreach (var localVariable in localVariables)
        {
            if (localVariableSyntax == null)
                localVariableSyntax = new LocalsSyntax();
                
            var localVariableRaslName = RaslMemberNameEncoder.Encode(mComponentInfoService.GetRaslName(localVariable));
            var constructorType = mComponentInfoService.GetComponentType(localVariable);
            var localVariableDeclationSyntax = new NewSyntax(new IdentifierSyntax(constructorType.FullName), new IdentifierSyntax(localVariableRaslName));
            // Each declaration starts on its own line and is followed by a blank line, which
            // separates consecutive locals.
            localVariableSyntax.Body.Add(localVariableDeclationSyntax, startNewLine: true);
            localVariableSyntax.Body.AddNewLine();
                
            var localVariableComponentId = mComponentInfoService.GetUniqueId(localVariable);

            // The Id is written as a string literal of the component identity's ChildId, and it is
            // added to the declaration body before the helper adds any property assignments.
            var idAssignment = new AssignmentSyntax(new IdentifierSyntax("Id"), new StringLiteralSyntax(localVariableComponentId.ChildId.ToString()));
            localVariableDeclationSyntax.Body.Add(idAssignment, startNewLine: true);
            idAssignment.AddAfter(new SemiColonToken());

            // When we get here the local variable is not attached to the form so we must supply the property values
            mComponentPropertySyntaxHelper.CreatePropertyAssignments(localVariableDeclationSyntax, localVariable);
        }

        return localVariableSyntax;
    }
}
