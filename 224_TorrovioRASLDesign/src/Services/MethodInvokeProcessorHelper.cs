/*
 * Turns parsed method-invoke syntax into designer blocks. It resolves jump targets, maps call
 * arguments onto a block's data fittings or ports, records cast types on member prototypes, and
 * swaps a block for a better-matching overload while moving its links. The class is registered as
 * a studio singleton, so the session and helpers set by the first Initialize call are shared by
 * every later use. ProcessJump and both parameter methods depend on that stored state, while
 * ApplyBestOverload receives its session and syntax helper as arguments. Argument values
 * themselves are written by the syntax processor helper; this class only decides which fitting or
 * port each argument goes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.DynamicMembers;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.Services
{
    /// <summary>
    /// Registered as a singleton, so one instance and its initialized fields serve every caller in
    /// the Studio container.
    /// </summary>
    [Service(typeof(IMethodInvokeProcessorHelper), ServiceType.Singleton, SupportedContainers.Studio)]
    public class MethodInvokeProcessorHelper : IMethodInvokeProcessorHelper
    {
        private readonly IFittingHelperService mFittingHelperService;
        private readonly ICastTypeResolutionService mCastTypeResolutionService;
        private readonly IMethodOverloadFinder mMethodOverloadFinder;

        private IBlockLinkHelperService mBlockLinkHelperService;
        private IAutomationCreationSession mSession;
        private ISyntaxProcessorHelper mSyntaxProcessorHelper;
        /// <summary>
        /// Guards Initialize so that the session and helpers are captured only once per instance.
        /// </summary>
        private bool mInitialized;

        public MethodInvokeProcessorHelper(
            IFittingHelperService fittingHelperService,
            ICastTypeResolutionService castTypeResolutionService,
            IMethodOverloadFinder methodOverloadFinder)
        {
            mFittingHelperService = fittingHelperService;
            mCastTypeResolutionService = castTypeResolutionService;
            mMethodOverloadFinder = methodOverloadFinder;
        }

        public void Initialize(
            IAutomationCreationSession session,
            ISyntaxProcessorHelper syntaxProcessorHelper,
            IBlockLinkHelperService blockLinkHelperService
        )
        {
            // Later calls return here even when they pass a different session, so the fields keep
            // pointing at the first session.
            if (mInitialized)
                return;

            // All three arguments must be non-null, and the flag is set only after all three
            // checks pass, so a call that throws can be retried.
            mSession = session ?? throw new ArgumentNullException(nameof(session));
            mSyntaxProcessorHelper = syntaxProcessorHelper ?? throw new ArgumentNullException(nameof(syntaxProcessorHelper));
            mBlockLinkHelperService = blockLinkHelperService ?? throw new ArgumentNullException(nameof(blockLinkHelperService));
            mInitialized = true;
        }

        /// <summary>
        /// Returns null for a blank label name or when no label block matches. Otherwise it adds a
        /// jump block aimed at that label, fills its arguments and chains it after the session's
        /// LastExecutingBlock.
        /// </summary>
        public IConnectionBlock ProcessJump(MethodInvokeSyntax syntax, string labelName)
        {
            if (syntax == null)
                throw new ArgumentNullException(nameof(syntax));
            if (string.IsNullOrWhiteSpace(labelName))
                return null;

            // Label names are compared ignoring case, and SingleOrDefault throws if two label
            // blocks share a name under that comparison.
            var labelBlock = mSession.GetBlocks().SingleOrDefault(b => b is ILabelBlock l && l.LabelName.Equals(labelName, StringComparison.OrdinalIgnoreCase));
            if (labelBlock == null)
                return null;

            // The jump is bound to the label through its connectable's UniqueId, not through the
            // label name.
            var jumpBlock = mSession.Designer.CreateJumpBlock(labelBlock.Connectable.UniqueId);
            mSession.AddBlock(jumpBlock, null);
            ProcessStandardConnectionBlockParameters(syntax, jumpBlock);
            mBlockLinkHelperService.CreateExecutionLink(mSession.LastExecutingBlock, jumpBlock, syntax);
            return jumpBlock;
        }

        /// <summary>
        /// Matches arguments to data in-port fittings by order. Each argument takes the first data
        /// fitting not yet claimed, so with three arguments and two data fittings the third
        /// argument is skipped without error.
        /// </summary>
        public void ProcessStandardConnectionBlockParameters(MethodInvokeSyntax syntax, IStandardConnectionBlock block)
        {
            if (syntax == null)
                throw new ArgumentNullException(nameof(syntax));
            if (block == null)
                throw new ArgumentNullException(nameof(block));

            var connectedFittingBlocks = new List<IFittingBlock>();

            foreach (var parameter in syntax.Parameters.Parameters)
            {
                // Fittings are queried again on every pass, and the already-claimed list keeps one
                // fitting from receiving two arguments.
                var inPortFittingBlock = block.GetBodyFittings()
                    .FirstOrDefault(f => f.InPort is { IsDataPort: true } && !connectedFittingBlocks.Contains(f));
                if (inPortFittingBlock == null)
                    continue;

                connectedFittingBlocks.Add(inPortFittingBlock);

                // Count minus one is the argument's own index, because arguments are skipped only
                // after every fitting has been claimed.
                if (parameter is ICastTypeNameSyntax castParam && !string.IsNullOrWhiteSpace(castParam.CastTypeName))
                    SetCastTypeOnParameterPrototype(block, connectedFittingBlocks.Count - 1, castParam.CastTypeName!, inPortFittingBlock);

                // A NotConnected placeholder still claims its fitting, which keeps the following
                // arguments aligned with their positions.
                if (parameter is not NotConnectedSyntax)
                    mSyntaxProcessorHelper.ProcessDataAssignment(block, mFittingHelperService.GetFittingName(inPortFittingBlock), parameter, false);
            }
        }

        /// <summary>
        /// Matches arguments to writable data ports by parameter name rather than by order, and
        /// takes cast positions from ParameterInfo.Position.
        /// </summary>
        public void ProcessConnectionBlockParameters(
            MethodInvokeSyntax syntax,
            System.Reflection.MethodInfo methodInfo,
            IConnectionBlock block
        )
        {
            if (syntax == null)
                throw new ArgumentNullException(nameof(syntax));
            if (methodInfo == null)
                throw new ArgumentNullException(nameof(methodInfo));
            if (block == null)
                throw new ArgumentNullException(nameof(block));

            var methodParameters = methodInfo.GetParameters();
            // A count mismatch leaves the block untouched instead of throwing.
            if (methodParameters.Length != syntax.Parameters.Parameters.Count())
                return;

            for (var position = 0; position < methodParameters.Length; position++)
            {
                var connectionPort = GetMatchingPort(block, methodParameters[position]);
                // Unlike the count mismatch above, a parameter with no matching port aborts
                // processing, and earlier parameters stay assigned.
                if (connectionPort == null)
                    throw new ApplicationException("Parameter " + methodParameters[position].Name + " not found on component.");

                var param = syntax.Parameters.Parameters.ElementAt(position);
                if (param is ICastTypeNameSyntax castParam && !string.IsNullOrWhiteSpace(castParam.CastTypeName))
                    SetCastTypeOnParameterPrototype(block, methodParameters[position].Position, castParam.CastTypeName!, connectionPort.FittingBlock);

                //only set values if placeholder is not set as NotConnected
                if (param is not NotConnectedSyntax)
                    mSyntaxProcessorHelper.ProcessPortDataAssignment(connectionPort, connectionPort.MemberName, param);
            }
        }

        /// <summary>
        /// Leaves the block as it is when there are zero or one candidates, or when the finder
        /// returns null or the block's current member. Otherwise the caller gets a replacement
        /// block and must use it, because the old block is removed.
        /// </summary>
        public IConnectionBlock ApplyBestOverload(IAutomationCreationSession session,
            IStandardConnectionBlock methodBlock,
            MethodInvokeSyntax methodInvokeSyntax,
            IEnumerable<System.Reflection.MethodInfo> candidateMethods,
            ISyntaxProcessorHelper syntaxProcessorHelper)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            if (methodBlock == null) throw new ArgumentNullException(nameof(methodBlock));
            if (methodInvokeSyntax == null) throw new ArgumentNullException(nameof(methodInvokeSyntax));
            if (candidateMethods == null) throw new ArgumentNullException(nameof(candidateMethods));
            if (syntaxProcessorHelper == null) throw new ArgumentNullException(nameof(syntaxProcessorHelper));

            // Count() enumerates the candidates, and the finder then enumerates them again.
            if (candidateMethods.Count() <= 1)
                return methodBlock;

            var bestOverload = mMethodOverloadFinder.FindBestOverloadForConnectedBlock(
                candidateMethods, methodInvokeSyntax.Parameters, methodBlock, session, syntaxProcessorHelper);
            if (bestOverload != null && (System.Reflection.MemberInfo)bestOverload != methodBlock.Connectable.MemberInfo)
                return ChangeOverload(session, methodBlock, bestOverload);
            return methodBlock;
        }

        /// <summary>
        /// Does nothing when the cast type does not resolve or there is no method prototype with a
        /// signature. Only the first such prototype is changed.
        /// </summary>
        public void SetCastReturnTypeOnMethodPrototype(IConnectionBlock block, string castTypeName)
        {
            var type = mCastTypeResolutionService.ResolveCastType(castTypeName);
            if (type == null)
                return;

            var prototype = block?.Connectable?.MemberPrototypes?.ToList()?.FirstOrDefault(p => p.MemberType == System.Reflection.MemberTypes.Method && p.Signature != null);
            if (prototype == null)
                return;

            // Stores the assembly-qualified name when one exists and falls back to FullName
            // otherwise.
            prototype.Signature.CastReturnTypeName = type.AssemblyQualifiedName ?? type.FullName;
        }

        /// <summary>
        /// Creates a block for the new overload on the same static type or component instance,
        /// moves execution links and then per-fitting data links onto it, and finally removes the
        /// old block. If the instance is not an IComponent, the original block is returned and
        /// nothing is changed.
        /// </summary>
        private IConnectionBlock ChangeOverload(IAutomationCreationSession session, IStandardConnectionBlock methodBlock, System.Reflection.MethodInfo newMethodInfo)
        {
            IStandardConnectionBlock newMethodBlock;

            if (methodBlock.Connectable.IsStaticMember)
                newMethodBlock = (IStandardConnectionBlock)session.Designer.CreateBlockForStatic(methodBlock.Connectable.InstanceType!, newMethodInfo);
            else
            {
                var instance = methodBlock.Connectable.GetInstance(null);
                if (instance is not System.ComponentModel.IComponent component)
                    return methodBlock;

                newMethodBlock = (IStandardConnectionBlock)session.Designer.CreateComponentBlock(component, newMethodInfo);
            }

            var fittings = methodBlock.GetBodyFittings().ToList();

            // Execution links move only when both blocks expose the same kind of port.
            if (methodBlock.DefaultExecutionInPort != null && newMethodBlock.DefaultExecutionInPort != null)
            {
                // The links are copied to a list first because each iteration deletes a link from
                // the collection being read.
                foreach (var link in methodBlock.DefaultExecutionInPort.IncomingLinks.ToList())
                {
                    var fromBlock = link.FromBlock;
                    session.Designer.DeleteLink(link.LinkPartId);
                    session.Designer.CreateExecutionLink(fromBlock, newMethodBlock);
                }
            }

            if (methodBlock.DefaultExecutionOutPort != null && newMethodBlock.DefaultExecutionOutPort != null)
            {
                foreach (var link in methodBlock.DefaultExecutionOutPort.OutgoingLinks.ToList())
                {
                    var toBlock = link.ToBlock;
                    session.Designer.DeleteLink(link.LinkPartId);
                    session.Designer.CreateExecutionLink(newMethodBlock, toBlock);
                }
            }

            var newFittings = newMethodBlock.GetBodyFittings().ToList();

            // Old and new fittings are paired by index, so for example fitting 2 maps to new
            // fitting 2. The loop stops at the first index the new block lacks.
            for (int x = 0; x < fittings.Count(); x++)
            {
                var fitting = fittings.ElementAt(x);
                var newFitting = newFittings.ElementAtOrDefault(x);

                if (newFitting == null)
                    break;

                // An edited fitting passes on its value only when the new fitting is also
                // editable. Either way it skips link moving, because continue follows.
                if (fitting is IEditableFittingBlock edited && edited.Edited)
                {
                    if (newFitting is IEditableFittingBlock)
                    {
                        var value = edited.GetEditValue();
                        // The value is set through the new fitting's member name, not through the
                        // old one.
                        newMethodBlock.SetFittingsDefaultValue(newFitting.InMemberInfo.Name, value);
                    }
                    continue;
                }

                if (fitting.InPort != null)
                {
                    foreach (var link in fitting.InPort.IncomingLinks.ToList())
                    {
                        var fromPort = link.FromConnectionPort;
                        session.Designer.DeleteLink(link.LinkPartId);
                        session.Designer.CreateDataLink(fromPort, newFitting.InPort!);
                    }
                }

                if (fitting.OutPort != null)
                {
                    foreach (var link in fitting.OutPort.OutgoingLinks.ToList())
                    {
                        var toPort = link.ToConnectionPort;
                        session.Designer.DeleteLink(link.LinkPartId);
                        session.Designer.CreateDataLink(newFitting.OutPort!, toPort);
                    }
                }
            }

            // The old block is removed only after all of its links have been rewired.
            session.Designer.RemoveBlock(methodBlock);

            return newMethodBlock;
        }

        /// <summary>
        /// parameterPosition indexes the first method prototype's parameter list. A null fitting
        /// just skips the refresh.
        /// </summary>
        private void SetCastTypeOnParameterPrototype(IConnectionBlock block, int parameterPosition, string castTypeName, IFittingBlock? fittingBlock)
        {
            var type = mCastTypeResolutionService.ResolveCastType(castTypeName);
            if (type == null)
                return;

            var prototype = block?.Connectable?.MemberPrototypes?.ToList()?.FirstOrDefault(p => p.MemberType == System.Reflection.MemberTypes.Method && p.Signature?.ParameterPrototype != null);
            var parameterPrototype = prototype?.Signature?.ParameterPrototype?.GetForPosition(parameterPosition);
            if (parameterPrototype == null)
                return;

            parameterPrototype.CastTypeName = type.AssemblyQualifiedName ?? type.FullName;

            // force a refresh of the fitting to get the new type
            fittingBlock?.RefreshFitting();
        }

        /// <summary>
        /// Only data ports backed by writable properties qualify. A port matches on its member name
        /// or on a non-null alias of a mutable member.
        /// </summary>
        private IConnectionPort? GetMatchingPort(IConnectionBlock block, System.Reflection.ParameterInfo paramInfo)
        {
            var settablePorts = block.GetPorts().Where(p => p.IsDataPort &&
                    p.MemberInfo is System.Reflection.PropertyInfo { CanWrite: true });

            var connectionPort = settablePorts.FirstOrDefault(p => p.MemberInfo?.Name == paramInfo.Name || p.MemberInfo is IMutableMember { AliasName: not null } member && member.AliasName == paramInfo.Name);
            if (connectionPort != null)
                return connectionPort;

            // Parameters that are not DynamicParameterInfo get null here, while dynamic ones are
            // searched again using the DynamicParameterInfo's own Name.
            if (paramInfo is not DynamicParameterInfo dynamicParamInfo)
                return null;

            return settablePorts.FirstOrDefault(p => p.MemberInfo?.Name == dynamicParamInfo.Name || p.MemberInfo is IMutableMember { AliasName: not null } member && member.AliasName == dynamicParamInfo.Name);
        }
    }
}
