/*
 * Resolves parameter-identifier syntax. With a sub-member, it rebuilds a dotted identifier and
 * hands it to the general child-syntax processing. Otherwise it returns the entry-point or label
 * block whose name matches the identifier, ignoring case, and throws when none matches.
 * GetDataMemberName gives the parameter name, or delegates to the sub-member's processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [RaltaRix.Service(typeof(IParameterIdentifierProcessor), ServiceType.Regular, SupportedContainers.Design)]
    public class ParameterIdentifierProcessor : BaseSyntaxProcessor<ParameterIdentifierSyntax>, IParameterIdentifierProcessor
    {
        public ParameterIdentifierProcessor(IMemberService memberService)
            : base(memberService) { }

        protected internal override IConnectionBlock InternalProcessSyntax(ParameterIdentifierSyntax syntax)
        {
            if (syntax.SubMemberSyntax != null)
            {
                // Identifier Foo, parameter Bar and sub-member Baz become the identifier
                // Foo.Bar.Baz, processed as a fresh child syntax.
                IdentifierSyntax identifierSyntax = new IdentifierSyntax($"{((TokenSyntax)syntax.Identifier).Value}.{((TokenSyntax)syntax.ParameterIdentifier).Value}.{syntax.SubMemberSyntax}");
                return SyntaxProcessorHelper.ProcessChildSyntax(identifierSyntax);
            }

            IEnumerable<IConnectionBlock> blocks = from IConnectionBlock block in Session.GetBlocks()
                                                   where block is IEntryPointBlock || (block is ILabelBlock)
                                                   select block;

            string identifier = ((TokenSyntax)syntax.Identifier).Value;

            // The first block in session order whose entry-point method name or label name equals
            // the identifier wins.
            foreach (IConnectionBlock block in blocks)
            {
                IEntryPointBlock entryPointBlock = block as IEntryPointBlock;

                if (entryPointBlock is not null)
                {
                    if (entryPointBlock.MethodName.Equals(identifier, StringComparison.OrdinalIgnoreCase))
                    {
                        return block;
                    }
                }

                ILabelBlock labelBlock = block as ILabelBlock;

                if (labelBlock is not null)
                {
                    if (labelBlock.LabelName.Equals(identifier, StringComparison.OrdinalIgnoreCase))
                    {
                        return block;
                    }
                }
            }

            throw new ApplicationException("No entry point or label block found that matches: '" + identifier + "'");
        }

        public string GetDataMemberName(Torrovio.RASL.Syntax.Syntax syntax)
        {
            if (syntax is null)
            {
                throw new ArgumentNullException("syntax");
            }

            // The cast makes any other syntax type throw; the session's processor for a sub-member
            // must implement IDataReferenceSyntaxProcessor.
            ParameterIdentifierSyntax parameterIdentifierSyntax = (ParameterIdentifierSyntax)syntax;

            if (parameterIdentifierSyntax.SubMemberSyntax != null)
            {
                ISyntaxProcessor subSyntaxProcessor = Session.GetProcessor(parameterIdentifierSyntax.SubMemberSyntax);

                return ((IDataReferenceSyntaxProcessor)subSyntaxProcessor).GetDataMemberName(parameterIdentifierSyntax.SubMemberSyntax);
            }

            return ((TokenSyntax)parameterIdentifierSyntax.ParameterIdentifier).Value;
        }
    }
}
