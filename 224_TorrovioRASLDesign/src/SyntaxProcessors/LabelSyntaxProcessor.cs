/*
 * Creates a label block named after the label's identifier. For each parameter declaration in the
 * label's parameter list, it adds one typed parameter to that block and then returns the block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors;

/// <summary>
/// Provides access to the <see cref="LabelSyntaxProcessor"/> class
/// </summary>
[Service(typeof(ILabelSyntaxProcessor), SupportedContainers = SupportedContainers.All)]    
public class LabelSyntaxProcessor : BaseSyntaxProcessor<LabelSyntax>, ILabelSyntaxProcessor
{
    private readonly ITypeResolutionService mTypeResolutionService;

    public LabelSyntaxProcessor(IMemberService memberService, ITypeResolutionService typeResolutionService)
        : base(memberService)
    {
        mTypeResolutionService = typeResolutionService;
    }

    /// <inheritdoc />
    protected internal override IConnectionBlock InternalProcessSyntax(LabelSyntax labelSyntax)
    {
        string           labelName  = labelSyntax.Identifier.Value;
        ILabelBlock      labelBlock = (ILabelBlock)Session.Designer.CreateLabelBlock(labelName);
        // Entries of other syntax kinds in the parameter list are skipped, and parameters are
        // added in declaration order.
        IEnumerable<ParameterDeclarationSyntax> parameterDeclarationSyntaxes = labelSyntax.ParameterList.SyntaxParts
                                                                                          .Where(s => s is ParameterDeclarationSyntax)
                                                                                          .Cast<ParameterDeclarationSyntax>();

        foreach (ParameterDeclarationSyntax parameterDeclarationSyntax in parameterDeclarationSyntaxes)
        {
            string parameterName = parameterDeclarationSyntax.ParameterName.Value;
            // The declared type name is turned into a Type by the injected ITypeResolutionService
            // before it is added to the block.
            Type   paramType     = mTypeResolutionService.GetType(parameterDeclarationSyntax.ParameterTypeName.Value);
            labelBlock.AddParameter(parameterName, paramType);
        }

        return labelBlock;
    }
}
