using System;
using System.ComponentModel.Design;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Controls.ComparisonOperators;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors;

using Syntax = Torrovio.RASL.Syntax.Syntax;

[Service(typeof (IIfSyntaxProcessor), SupportedContainers = SupportedContainers.All)]
public class IfSyntaxProcessor : BaseSyntaxProcessor<IfSyntax>, IIfSyntaxProcessor
{
  public IfSyntaxProcessor(IMemberService memberService) : base(memberService)
  {
  }

  /// <inheritdoc />
  protected internal override IConnectionBlock InternalProcessSyntax(IfSyntax syntax)
  {
    Type connectableHostType = this.GetConnectableHostType(syntax.ComparisonToken);
    IComparisonBlock destBlock = (IComparisonBlock) this.Session.Designer.AddConnectableHost(connectableHostType, true);
    ISyntaxProcessor processor = this.Session.GetProcessor(syntax.LeftClause);
    if (!(processor is IDataReferenceSyntaxProcessor dataReferenceProcessor))
    {
      throw new ApplicationException("If left clause does not return data");
    }
    string dataMemberName = dataReferenceProcessor.GetDataMemberName(syntax.LeftClause);
    IConnectionBlock connectionBlock1 = this.SyntaxProcessorHelper.ProcessChildSyntax((Syntax) syntax.LeftClause);
    if (connectionBlock1 is IExpressionBlock expressionBlock)
    {
      this.Session.Designer.CreateDataLink(expressionBlock.DataOutputPort, destBlock.DataPort);
    }
    else
    {
      this.Session.Designer.CreateDataLink((IDataBlock) connectionBlock1, dataMemberName, destBlock.DataPort);
    }
    if (syntax.RightClause is LiteralSyntax literalSyntax)
    {
      object obj = literalSyntax.Value;
      destBlock.SetCompareValue(obj);
    }
    IConnectionBlock connectionBlock2 = this.Session.LastExecutingBlock;
    BlockLinkHelperService.CreateExecutionLink(connectionBlock2, (IConnectionBlock) destBlock, (Syntax) syntax);
    this.Session.SetLastBlock((IConnectionBlock) destBlock);
    this.Session.SetBlockExecutionOutPort((IConnectionBlock) destBlock, destBlock.TruePort);
    this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.IfBody);
    if (syntax.ElseBody != null)
    {
      this.Session.SetLastBlock((IConnectionBlock) destBlock);
      this.Session.SetBlockExecutionOutPort((IConnectionBlock) destBlock, destBlock.FalsePort);
      this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.ElseBody);
    }
    this.Session.SetLastBlock(connectionBlock2);
    return (IConnectionBlock) destBlock;
  }

  private Type GetConnectableHostType(ComparisonToken comparisonToken)
  {
    switch (comparisonToken)
    {
      case EqualsToken _:
        return typeof (Equals);
      case NotEqualsToken _:
        return typeof (DoesNotEqual);
      case GreaterThanToken _:
        return typeof (GreaterThan);
      case GreaterThanOrEqualsToken _:
        return typeof (GreaterThanOrEqualTo);
      case LessThanToken _:
        return typeof (LessThan);
      default:
        return typeof (LessThanOrEqualTo);
    }
  }
}
