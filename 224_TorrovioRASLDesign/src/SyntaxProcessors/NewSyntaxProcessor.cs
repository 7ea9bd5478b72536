/*
 * Handles a new-object syntax node in one of three ways, chosen by its grandparent syntax. Under
 * globals it produces nothing. Under locals it creates a named component of the resolved type,
 * applies the body's property assignments to it, and also returns no block. Anywhere else it adds
 * a constructor block to the design surface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [RaltaRix.Service(typeof(INewSyntaxProcessor), ServiceType.Regular, SupportedContainers.Design)]
    public class NewSyntaxProcessor : BaseSyntaxProcessor<NewSyntax>, INewSyntaxProcessor
    {
        private readonly ITypeResolutionService mTypeResolutionService;

        public NewSyntaxProcessor(IMemberService memberService, ITypeResolutionService typeResolutionService)
            : base(memberService)
        {
            mTypeResolutionService = typeResolutionService;
        }

        protected internal override IConnectionBlock InternalProcessSyntax(NewSyntax syntax)
        {
            string typeName = ((TokenSyntax)syntax.TypeIdentifier).Value;
            // throwOnError is true, so an unknown type name raises rather than returning null,
            // even for globals.
            Type type = mTypeResolutionService.GetType(typeName, true);
            if (syntax.Parent?.Parent is GlobalsSyntax)
            {
                return null;
            }

            if (syntax.Parent?.Parent is LocalsSyntax)
            {
                // Locals decode the stored name before creating the component, while the
                // constructor block below uses the raw identifier text.
                string name = RaslMemberNameEncoder.Decode(((TokenSyntax)syntax.NameIdentifier).Value);
                IComponent component = Session.Designer.CreateComponent(type, name);

                foreach (AssignmentSyntax assignment in syntax.Body.SyntaxParts.OfType<AssignmentSyntax>())
                {
                    SyntaxProcessorHelper.ExecutePropertyAssignment(component, assignment);
                }

                return null;
            }

            Type[] argTypes;
            // Every argument is typed as object, so the constructor block gets one object slot per
            // argument; new T(a, b) yields two. No list or an empty list gives Type.EmptyTypes.
            if ((syntax.ParameterList is null) || !syntax.ParameterList.Parameters.Any())
            {
                argTypes = Type.EmptyTypes;
            }
            else
            {
                var argTypeList = new List<Type>();

                foreach (var parameter in syntax.ParameterList.Parameters)
                {
                    argTypeList.Add(typeof(object));
                }

                argTypes = argTypeList.ToArray();
            }

            // Create a constructor block for the type.
            return Session.Designer.CreateConstructorBlock(type, ((TokenSyntax)syntax.NameIdentifier).Value, argTypes);
        }
    }
}
