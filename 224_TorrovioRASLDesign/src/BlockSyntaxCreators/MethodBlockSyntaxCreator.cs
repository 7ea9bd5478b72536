/*
 * Generates the invocation statement for a method block. The identifier and return cast come from
 * the block's method prototypes and the identifier resolution service. Arguments come from one of
 * two sources: for a LINQ method, a single lambda built around the query string; otherwise, each
 * input port's assignment syntax, cast per parameter position and annotated with comment blocks
 * anchored to the incoming links. The use-key helper may wrap the call. Otherwise the call is
 * terminated and appended to the body; in both cases it is registered with the session before
 * key-exception syntax is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Query;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    /// <summary>
    /// BlockSyntaxCreator implementation for creating the syntax
    /// of method blocks
    /// </summary>
    [Service(typeof(IMethodBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class MethodBlockSyntaxCreator : BaseBlockSyntaxCreator<ConnectableMethod>, IMethodBlockSyntaxCreator
    {
        /// <summary>
        /// Injected services; the use-key helper is re-initialized with the current session on
        /// every generation before it is used.
        /// </summary>
        private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;
        private readonly ICastTypeResolutionService mCastTypeResolutionService;
        private readonly IUseKeyBlockSyntaxHelper mUseKeyBlockSyntaxHelper;
        
        public MethodBlockSyntaxCreator(IBlockIdentifierResolutionService blockIdentifierResolutionService, ICastTypeResolutionService castTypeResolutionService, IUseKeyBlockSyntaxHelper useKeyBlockSyntaxHelper)
        {
            mBlockIdentifierResolutionService = blockIdentifierResolutionService;
            mCastTypeResolutionService = castTypeResolutionService;
            mUseKeyBlockSyntaxHelper = useKeyBlockSyntaxHelper;
        }

        protected internal override Torrovio.RASL.Syntax.Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            var identifierName = GetMethodIdentifierName(block);
            var returnCastTypeName = GetReturnCastTypeName(block);
            MethodInvokeSyntax syntax = new MethodInvokeSyntax(new IdentifierSyntax(identifierName, returnCastTypeName), null);
            if (block is IToDoMethodBlock toDoBlock)
            {
                bool exists = Session.GetCreatedToDoDeclarations().Any(d => d.Identifier.Value == identifierName);
                if (!exists)
                {
                    ToDoSyntax toDoSyntax = BlockSyntaxHelper.CreateToDoSyntax(toDoBlock);
                    Session.AddToDoDeclaration(toDoSyntax);                        
                }
            }

            // add assignments to method parameters
            string linqQueryString = GetLinqQueryString(block);
            bool isLinqMethod = !string.IsNullOrWhiteSpace(linqQueryString);
            // A LINQ method receives exactly one argument, the lambda carrying the query; its
            // ports feed only the lambda's parameter defaults.
            if (isLinqMethod)
            {
                var linqLambdaParameter = CreateLinqLambdaParameter(block, linqQueryString);
                syntax.Parameters.AddParameter(linqLambdaParameter);
            }
            else
            {
                // The position counts every input port, connected or not, so it stays aligned with
                // the prototype's parameter positions: the third port always looks up position 2.
                int position = 0;
                // The comment blocks are read from the document once and then filtered for each
                // incoming link.
                var comments = Session.Document.GetCommentBlocks().ToList();
                foreach (var port in this.GetInputPorts(block))
                {
                    Syntax.Syntax argument = BlockSyntaxHelper.GetAssignmentSyntax(port);
                    var parameterCastType = GetParameterCastTypeName(block, position);
                    position ++;
                    // An unconnected port still takes an argument slot as NotConnectedSyntax
                    // carrying the cast type, which keeps the argument list positional.
                    if (argument == null || argument is NotConnectedSyntax)
                    {
                        argument = new NotConnectedSyntax(parameterCastType);
                    }
                    else
                    {
                        // Where the prototype gives a cast, an identifier is replaced by a new
                        // IdentifierSyntax that carries the cast, while a literal has its cast set
                        // in place; other argument kinds stay uncast.
                        if (!string.IsNullOrWhiteSpace(parameterCastType))
                        {
                            if (argument is IdentifierSyntax identifierSyntax)
                            {
                                argument = new IdentifierSyntax(identifierSyntax.Value, parameterCastType);
                            } else if (argument is LiteralSyntax literalSyntax)
                            {
                                literalSyntax.CastTypeName = parameterCastType;
                            }
                        }
                    }

                    List<CommentBlockSyntax> commentBlocks = new List<CommentBlockSyntax>();
                    foreach (var incomingLink in port.IncomingLinks)
                    {
                        // A comment belongs to this argument when it is anchored either to the
                        // link itself or to the block the link starts from. As a result, a comment
                        // on a source block that feeds two ports is attached to both arguments.
                        var aoc = comments.Where(c => c.AnchoredPartId == incomingLink.LinkPartId || c.AnchoredPartId == incomingLink.FromBlock.PartID);
                        foreach (var commentBlock in aoc)
                        {
                            var commentBlockSyntax = BlockSyntaxHelper.CreateAnchoredCommentBlockSyntax(commentBlock, argument);
                            if (commentBlockSyntax != null)
                            {
                                commentBlocks.Add(commentBlockSyntax);
                            }                            
                        }                        
                    }

                    syntax.Parameters.AddParameter(argument, commentBlocks);
                }                
            }

            mUseKeyBlockSyntaxHelper.Initialize(Session, BlockSyntaxHelper, mBlockIdentifierResolutionService);
            var useKeySyntax = mUseKeyBlockSyntaxHelper.CreateUseKeySyntax(block, bodySyntax, syntax.ToString());
            // A null result means no use-key wrapper, so the plain call becomes its own terminated
            // statement. Otherwise the call is not added here, and the helper's syntax is what
            // gets returned.
            if (useKeySyntax == null)
            {
                syntax.AddEndOfStatement();
                bodySyntax.Add(syntax, startNewLine: true);
            }
            // The block is always registered against the inner call, even when a use-key wrapper
            // is returned.
            Session.AddSyntax(block, syntax);
            mUseKeyBlockSyntaxHelper.CreateKeyExceptionSyntax(block, bodySyntax);
            // The cast gives both operands of ?? the common Syntax type.
            return (Torrovio.RASL.Syntax.Syntax)useKeySyntax ?? syntax;
        }

        /// <summary>
        /// Input ports are chosen by block kind: data inputs for expression blocks, all ports for
        /// label blocks, or the in ports of body fittings in order for standard blocks. Any other
        /// block yields an empty list.
        /// </summary>
        private IEnumerable<IConnectionPort> GetInputPorts(IConnectionBlock block)
        {
            if (block is IExpressionBlock expressionBlock)
            {
                return expressionBlock.DataInputPorts;
            } 
            if (block is ILabelBlock labelBlock)
            {
                return labelBlock.GetPorts();
            }

            List<IConnectionPort> ports = new List<IConnectionPort>();
            if (block is IStandardConnectionBlock standardConnectionBlock)
            {
                foreach (var fittingBlock in standardConnectionBlock.GetBodyFittings())
                {
                    if (fittingBlock.InPort != null) { ports.Add(fittingBlock.InPort); }
                }
            }

            return ports;
        }

        private string GetParameterCastTypeName(IConnectionBlock block, int parameterPosition)
        {
            // Only the first method prototype that has a parameter prototype is consulted. A
            // missing block, connectable, prototype or position yields a null cast type before
            // resolution.
            var method =block?.Connectable?.MemberPrototypes?.ToList()
                ?.FirstOrDefault(p => p.MemberType == MemberTypes.Method && p.Signature?.ParameterPrototype != null);
            var castType = method?.Signature.ParameterPrototype
                .GetForPosition(parameterPosition)?.CastTypeName;
            return mCastTypeResolutionService.ResolveCastTypeFullName(castType);
        }

        private string GetReturnCastTypeName(IConnectionBlock block)
        {
            // Only the first method prototype with a signature is consulted, the same way
            // parameter cast types are found.
            var method = block?.Connectable?.MemberPrototypes?.ToList()
                ?.FirstOrDefault(p => p.MemberType == MemberTypes.Method && p.Signature != null);
            var castType = method?.Signature.CastReturnTypeName;
            return mCastTypeResolutionService.ResolveCastTypeFullName(castType);
        }

        private string GetMethodIdentifierName(IConnectionBlock block)
        {
            // A jump block invokes its target label by the label's name.
            if (block is JumpBlock jumpBlock)
            {
                return jumpBlock.JumpHost.LabelHost.LabelName;
            }
            // A host without member info but with a named method prototype resolves its identifier
            // from that prototype's name; every other block resolves its identifier from the block
            // itself.
            if (block.ConnectableHost.MemberInfo == null && block.ConnectableHost.MemberPrototypes.Length > 0 &&
                !String.IsNullOrEmpty(block.ConnectableHost.MemberPrototypes[0].MemberName) &&
                block.ConnectableHost.MemberPrototypes[0].MemberType == MemberTypes.Method)
            {
                return mBlockIdentifierResolutionService.GetIdentifierName(block.ConnectableHost, Session.AutomationId,
                    block.ConnectableHost.MemberPrototypes[0].MemberName);
            }
            return mBlockIdentifierResolutionService.GetIdentifierName(block, Session.AutomationId);
        }

        private Syntax.Syntax CreateLinqLambdaParameter(IConnectionBlock block, string linqQuery)
        {
            StringLiteralSyntax queryStringSyntax = new StringLiteralSyntax(linqQuery);
            IConnectableMethod connectableMethod = (IConnectableMethod)block.ConnectableHost;
            ParameterCollection queryParameters = connectableMethod.LinqMethodInfo?.Parameters;
            // Without LINQ parameters the lambda holds only the query string.
            if (queryParameters == null || queryParameters.Count == 0)
            {
                return new LambdaExpressionSyntax(queryStringSyntax);
            }

            var sourceByParameterName = new Dictionary<string, IConnectionPort>();
            foreach (IConnectionPort inputPort in this.GetInputPorts(block))
            {
                if (inputPort.MemberInfo != null && !string.IsNullOrWhiteSpace(inputPort.MemberInfo.Name))
                {
                    // Ports are keyed by member name; if two ports share a name, the later one
                    // wins.
                    sourceByParameterName[inputPort.MemberInfo.Name] = inputPort;
                }
            }

            List<ParameterDeclarationSyntax> parameters = new List<ParameterDeclarationSyntax>();
            foreach (Parameter queryParameter in queryParameters)
            {
                Syntax.Syntax assignment = null;
                // A query parameter gets a default value only when a matching port supplies a
                // literal. Connected identifiers or other non-literal sources leave it unassigned,
                // and it is still declared with its type and name.
                if (sourceByParameterName.TryGetValue(queryParameter.Name, out IConnectionPort sourcePort))
                {
                    Syntax.Syntax sourceSyntax = BlockSyntaxHelper.GetAssignmentSyntax(sourcePort);
                    if (sourceSyntax is Syntax.LiteralSyntax literalSource)
                    {
                        assignment = literalSource;
                    }
                }

                parameters.Add(new ParameterDeclarationSyntax(Torrovio.RASL.Syntax.ParameterModifier.None, queryParameter.TypeName, queryParameter.Name, assignment));
            }

            return new LambdaExpressionSyntax(parameters, queryStringSyntax);
        }

        private string GetLinqQueryString(IConnectionBlock block)
        {
            // Returns null for anything that is not a LINQ method. Otherwise the host's stored
            // query is preferred, falling back to the query string of the first method prototype
            // whose matching member is an ILinqQueryMethodInfo.
            if (!(block?.ConnectableHost is IConnectableMethod connectableMethod) || !connectableMethod.IsLinqMethod)
                return null;

            if (!string.IsNullOrWhiteSpace(connectableMethod.LinqMethodInfo?.Query))
                return connectableMethod.LinqMethodInfo.Query;

            var selectedMethod = block.Connectable?.MemberPrototypes?.ToList()?.FirstOrDefault(p => p.MemberType == MemberTypes.Method && p.MatchingMember is ILinqQueryMethodInfo);
            return (selectedMethod?.MatchingMember as ILinqQueryMethodInfo)?.QueryString;
        }
    }
}
