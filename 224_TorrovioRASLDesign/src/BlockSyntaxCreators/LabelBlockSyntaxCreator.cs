/*
 * Turns a label block into a label declaration whose name and parameters come from the block, and
 * adds it to the caller's body. It then fills the label's own body with type-proxy statements,
 * pushed-data statements and the child statements reached from the block's default execution out
 * port.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.DynamicMembers;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    [Service(typeof(ILabelBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class LabelBlockSyntaxCreator : BaseBlockSyntaxCreator<LabelHost>, ILabelBlockSyntaxCreator
    {
        /// <summary>
        /// Set to true because this creator builds the label's downstream children itself, inside
        /// the label body (see the CreateChildSyntax call below).
        /// </summary>
        protected internal override bool HandlesChildProcessing => true;

        protected internal override Torrovio.RASL.Syntax.Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            ILabelBlock labelBlock = (ILabelBlock)block;
            LabelSyntax labelSyntax = new LabelSyntax(labelBlock.LabelName);
            foreach (IParamFitting parameter in labelBlock.GetFittings())
            {
                DynamicParameterInfo ParamInfo = (DynamicParameterInfo)parameter.ParamInfo;
                // Each fitting becomes an unmodified parameter typed by the fitting's full type
                // name and named by the alias from its DynamicParameterInfo, so the label's
                // parameters follow the order of the fittings.
                ParameterDeclarationSyntax parameterDeclarationSyntax = new ParameterDeclarationSyntax(ParameterModifier.None, parameter.ParamType.FullName, ParamInfo.AliasName);
                labelSyntax.ParameterList.AddParameter(parameterDeclarationSyntax);
            }
            // The label is added to the outer body before its own body is filled, so it stays in
            // that position whatever the helpers append afterwards.
            bodySyntax.Add(labelSyntax, startNewLine: true);
            BlockSyntaxHelper.CreateTypeProxySyntax(block, labelSyntax.Body);
            BlockSyntaxHelper.CreatePushedDataSyntax(block, labelSyntax.Body);
            BlockSyntaxHelper.CreateChildSyntax(block.DefaultExecutionOutPort, labelSyntax.Body);
            labelSyntax.Body.AddNewLine();
            return labelSyntax;
        }
    }
}
