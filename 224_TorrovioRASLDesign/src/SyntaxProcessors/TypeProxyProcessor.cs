/*
 * Builds a named type proxy block that reads from an output data port of another block. Event
 * identifiers resolve directly to an event block port through the blue dot service. Any other
 * input is first processed as a child syntax and joined to execution if it is not already, and
 * then the output port is chosen by the kind of input syntax. For method invocations, the proxied
 * type name written with angle brackets is rewritten into the backtick form passed to the type
 * resolution service.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using Torrovio.Studio.Shared.Extensions;

using RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {

    [ServiceAttribute(typeof(ITypeProxyProcessor), ServiceType.Singleton, SupportedContainers.Automation)]
    public class TypeProxyProcessor : BaseSyntaxProcessor<TypeProxySyntax>, ITypeProxyProcessor {
        private readonly ITypeResolutionService mTypeResolutionService;

        public TypeProxyProcessor(IMemberService memberService, ITypeResolutionService typeResolutionService) : base(memberService) { 
            mTypeResolutionService = typeResolutionService;
        }

        /// <summary>
        /// Only the first parameter is used as the proxy input; an empty parameter list throws.
        /// </summary>
        protected internal override IConnectionBlock InternalProcessSyntax(TypeProxySyntax syntax) {
            var assignFromSyntax = syntax.ParameterList.Parameters.FirstOrDefault();
            if (assignFromSyntax is null) {
                throw new ApplicationException("No type proxy input specified.");
            }

            IConnectionPort port = null;
            if (assignFromSyntax is IdentifierSyntax inputIdentifier
                && SyntaxIdentifierResolutionService.IsEventIdentifier(inputIdentifier.Value)
                && BlueDotService.TryResolveEventBlockPort(inputIdentifier.Value, out port)) {
                // An event identifier that resolves to an event block port skips child processing
                // and execution wiring entirely.
                return CreateTypeProxyBlock(port, syntax);
            }

            var assignFromBlock = SyntaxProcessorHelper.ProcessChildSyntax(assignFromSyntax);

            // If the input syntax did not create a block then we need to link execution explicitly.
            if (!assignFromBlock.ExecutionConnected) {
                // When the session has no executing block, the nearest ancestor block becomes the
                // source; if neither exists, no execution link is made.
                var source = Session.LastExecutingBlock ?? GetNearestAncestorBlock(assignFromSyntax);
                if (source != null) {
                    BlockLinkHelperService.CreateExecutionLink(source, assignFromBlock, assignFromSyntax);
                }
            }


            // For an input syntax of any other kind, port stays null and is passed to AddTypeProxy
            // unchanged.
            if (assignFromSyntax is IdentifierSyntax assignFromIdentifier) {
                port = GetPortForIdentifierSyntax(assignFromBlock, assignFromIdentifier);
            }
            else if (assignFromSyntax is MethodInvokeSyntax methodIdentifier) {
                port = GetPortForMethodInvokeSyntax(assignFromBlock, syntax);
            }
            else if (assignFromSyntax is ParameterIdentifierSyntax parameterIdentifierSyntax) {
                port = GetPortForParameterIdentifierSyntax(assignFromBlock, parameterIdentifierSyntax);
            }
            else if (assignFromSyntax is InvokeReferenceSyntax invokeReferenceSyntax) {
                port = GetPortForInvokeReferenceSyntax(assignFromBlock, invokeReferenceSyntax);
            }

            return CreateTypeProxyBlock(port, syntax);
        }

        /// <summary>
        /// The designer creates the proxy block for the port. Its component is then looked up by
        /// InstanceUniqueId so it can take the syntax's name before the block is registered in the
        /// session.
        /// </summary>
        private IConnectionBlock CreateTypeProxyBlock(IConnectionPort port, TypeProxySyntax syntax) {
            var block = Session.Designer.AddTypeProxy(port);
            var cis = Session.Designer.Automator.Site.GetService<IComponentIndexService>(true);
            var comp = cis.GetInstance(block.Connectable.InstanceUniqueId, true);
            comp.Site.Name = syntax.NameIdentifier.Value;

            Session.AddBlock(block, syntax);
            return block;
        }

        /// <summary>
        /// Rewrites angle-bracket generics recursively. Tracing "Dictionary&lt;string,
        /// List&lt;int&gt;&gt;": the base is Dictionary, the inner text "string, List&lt;int&gt;"
        /// has 2 arguments, and they become [string] and [List`1[[int]]], giving
        /// "Dictionary`2[[string],[List`1[[int]]]]".
        /// </summary>
        private string GetCompilerTypeName(string typeName) {
            if (string.IsNullOrEmpty(typeName)) {
                throw new ArgumentNullException(nameof(typeName));
            }

            var genericMarkerIndex = typeName.IndexOf('<');
            if (genericMarkerIndex == -1) {
                return typeName; // No generic arguments.
            }

            var result = new StringBuilder();
            // The last '>' is used so that nested closing brackets stay inside the argument text.
            var lastClosingBracket = typeName.LastIndexOf('>');

            // Part before the `<
            var baseType = typeName.Substring(0, genericMarkerIndex);
            // Part inside <>
            var genericArguments = typeName.Substring(genericMarkerIndex + 1, lastClosingBracket - genericMarkerIndex - 1);

            result.Append(baseType);
            result.Append('`');
            result.Append(GetGenericArgumentCount(genericArguments));
            result.Append('[');

            var argumentList = SplitGenericArguments(genericArguments);
            for (int i = 0; i < argumentList.Length; i++) {
                if (i > 0) {
                    result.Append(',');
                }
                result.Append('[');
                result.Append(GetCompilerTypeName(argumentList[i])); // recursive call
                result.Append(']');
            }

            result.Append(']');
            return result.ToString();
        }

        /// <summary>
        /// Counts commas only at depth 0 and adds one, so "string, List&lt;int, int&gt;" gives 2.
        /// An empty string still gives 1.
        /// </summary>
        private int GetGenericArgumentCount(string genericArguments) {
            int count = 0, depth = 0;
            foreach (char c in genericArguments) {
                if (c == '<') {
                    depth++;
                } else if (c == '>') {
                    depth--;
                } else if (c == ',' && depth == 0) {
                    count++;
                }
            }
            return count + 1;
        }

        /// <summary>
        /// Splits on the same top-level commas that GetGenericArgumentCount counts and trims each
        /// piece, so nested argument lists stay whole.
        /// </summary>
        private string[] SplitGenericArguments(string genericArguments) {
            int depth = 0, lastSplit = 0;
            var result = new List<string>();
            for (int i = 0; i < genericArguments.Length; i++) {
                if (genericArguments[i] == '<') depth++;
                else if (genericArguments[i] == '>') depth--;
                else if (genericArguments[i] == ',' && depth == 0) {
                    result.Add(genericArguments.Substring(lastSplit, i - lastSplit).Trim());
                    lastSplit = i + 1;
                }
            }
            result.Add(genericArguments.Substring(lastSplit).Trim());
            return result.ToArray();
        }

        private IConnectionPort GetPortForIdentifierSyntax(IConnectionBlock assignFromBlock, IdentifierSyntax inputIdentifier) {
            // "args.Total" looks for an output data port whose member name is Total; the 5
            // characters removed are the "args." prefix.
            if (inputIdentifier.Value.StartsWith("args.", StringComparison.Ordinal)) {
                var portName = inputIdentifier.Value.Substring(5);
                return assignFromBlock.GetPorts().FirstOrDefault(p => p.IsDataPort && !p.InputPort && p.MemberName == portName);
            } else {
                ComponentIdentity compId;
                string memberName;
                SyntaxIdentifierResolutionService.ParseIdentifier(inputIdentifier, out compId, out memberName);
                // Other identifiers are parsed for their member name, and the fitting for that
                // member provides the out port. The block is cast to IStandardConnectionBlock, so
                // a block of another kind throws.
                var fitting = FittingHelperService.GetFitting((IStandardConnectionBlock)assignFromBlock, memberName);
                return fitting.OutPort;
            }
        }

        private IConnectionPort GetPortForMethodInvokeSyntax(IConnectionBlock assignFromBlock, TypeProxySyntax syntax) {
            // Matches only an output port named Result whose readable property type is exactly the
            // resolved proxied type.
            var compilerTypeName = GetCompilerTypeName(syntax.ProxiedType.Value);
            var proxiedType = mTypeResolutionService.GetType(compilerTypeName);
            return assignFromBlock.GetPorts().FirstOrDefault(
                p => p.IsDataPort &&
                        !p.InputPort &&
                        p.MemberInfo is PropertyInfo propertyInfo &&
                        propertyInfo.CanRead &&
                        propertyInfo.PropertyType == proxiedType &&
                        p.MemberName == "Result");
        }

        private IConnectionPort GetPortForParameterIdentifierSyntax(IConnectionBlock assignFromBlock, ParameterIdentifierSyntax parameterIdentifierSyntax) {
            var memberName = parameterIdentifierSyntax.ParameterIdentifier.Value;
            // Matches an output port whose dynamic property alias equals the parameter name.
            return assignFromBlock.GetPorts().FirstOrDefault(p => p.IsDataPort && !p.InputPort && p.MemberInfo is DynamicPropertyInfo dynamicPropertyInfo && dynamicPropertyInfo.AliasName == memberName);
        }

        private IConnectionPort GetPortForInvokeReferenceSyntax(IConnectionBlock assignFromBlock, InvokeReferenceSyntax invokeReferenceSyntax) {
            var memberName = invokeReferenceSyntax.ParameterIdentifier.Value;
            // Uses the same alias match as the parameter-identifier case, keyed by the reference's
            // parameter identifier.
            return assignFromBlock.GetPorts().FirstOrDefault(p => p.IsDataPort && !p.InputPort && p.MemberInfo is DynamicPropertyInfo dynamicPropertyInfo && dynamicPropertyInfo.AliasName == memberName);
        }
    }
}
