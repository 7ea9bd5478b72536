/*
 * Turns an if statement into a comparison block in the designer. The comparison token picks the
 * block type, and the left clause is wired into the block's data port. A literal right clause
 * becomes the compare value, and the if and else bodies hang off the block's true and false
 * execution ports. Child blocks are chained through the session's last-block and
 * execution-out-port state, which is reset afterwards.
 */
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
    // The comparison token alone decides which comparison block type is added; see
    // GetConnectableHostType.
    Type connectableHostType = this.GetConnectableHostType(syntax.ComparisonToken);
    IComparisonBlock destBlock = (IComparisonBlock) this.Session.Designer.AddConnectableHost(connectableHostType, true);
    // The left clause's processor must be able to name a data member, or no data link can be
    // built, so anything else is rejected before the left clause is processed.
    ISyntaxProcessor processor = this.Session.GetProcessor(syntax.LeftClause);
    if (!(processor is IDataReferenceSyntaxProcessor dataReferenceProcessor))
    {
      throw new ApplicationException("If left clause does not return data");
    }
    // The member name is read before the child is processed and is used only when the left block
    // is not an expression block.
    string dataMemberName = dataReferenceProcessor.GetDataMemberName(syntax.LeftClause);
    IConnectionBlock leftClauseBlock = this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.LeftClause);
    // An expression block exposes its own output port, while any other block is cast to a data
    // block and linked through the named member.
    if (leftClauseBlock is IExpressionBlock expressionBlock)
    {
      this.Session.Designer.CreateDataLink(expressionBlock.DataOutputPort, destBlock.DataPort);
    }
    else
    {
      this.Session.Designer.CreateDataLink((IDataBlock) leftClauseBlock, dataMemberName, destBlock.DataPort);
    }
    // Only a literal right clause sets a compare value; any other right clause leaves the block's
    // compare value unchanged.
    if (syntax.RightClause is LiteralSyntax literalSyntax)
    {
      destBlock.SetCompareValue(literalSyntax.Value);
    }
    // Saved so the comparison block can be linked after it and so it can be restored once both
    // branches are processed.
    IConnectionBlock previousBlock = this.Session.LastExecutingBlock;
    BlockLinkHelperService.CreateExecutionLink(previousBlock, destBlock, syntax);
    this.Session.SetLastBlock(destBlock);
    // With the comparison block as last block and TruePort as its out port, the first block of the
    // if body attaches to the true branch.
    this.Session.SetBlockExecutionOutPort(destBlock, destBlock.TruePort);
    this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.IfBody);
    if (syntax.ElseBody != null)
    {
      // The if body has moved the last block, so it is reset to the comparison block and switched
      // to FalsePort before the else body is processed.
      this.Session.SetLastBlock(destBlock);
      this.Session.SetBlockExecutionOutPort(destBlock, destBlock.FalsePort);
      this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.ElseBody);
    }
    // After both branches, the session's last block is put back to the block that preceded the if.
    this.Session.SetLastBlock(previousBlock);
    return destBlock;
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
      // Any token not matched above, including a less-than-or-equals token, maps to
      // LessThanOrEqualTo.
      default:
        return typeof (LessThanOrEqualTo);
    }
  }
}
