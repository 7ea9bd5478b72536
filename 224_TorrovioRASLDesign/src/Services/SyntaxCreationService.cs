/*
 * Turns the ports of a design automation document into RASL syntax nodes. GetAssignmentSyntax
 * decides what feeds an input port. It uses an edited literal if there is one, otherwise the
 * syntax of the port at the far end of the first incoming link, and otherwise a not-connected
 * marker. GetPortSyntax then builds the reference to that output port, choosing a form by what
 * owns it: a grouped child host, a method block, an entry point, a label, or a plain identifier.
 * It reads the document, the automation id and already-registered block syntax from the session
 * stored by Initialize, so Initialize must run before any other public method.
 */
namespace Torrovio.RASL.Design.Services
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Torrovio.RaltaRix;
    using Torrovio.RASL.Syntax;

    using global::RaltaRix.Automation;
    using global::RaltaRix.Automation.Design;
    using global::RaltaRix.Automation.Design.ConnectionBlocks;
    using global::RaltaRix.Design;
    using global::RaltaRix.DynamicMembers;
    using global::RaltaRix.Utils.Extensions;

    [Service(typeof(ISyntaxCreationService), ServiceType.Singleton, SupportedContainers.Project)]
    public class SyntaxCreationService : ISyntaxCreationService
    {
        private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;
        private readonly IMethodReferenceResolutionService mMethodReferenceResolutionService;
        private readonly ICastTypeResolutionService mCastTypeResolutionService;
        /// <summary>
        /// Set only by Initialize and null until then; Document, AutomationId and GetSyntax are all
        /// read through it.
        /// </summary>
        private ISyntaxCreationSession mSession;

        public SyntaxCreationService(
            IBlockIdentifierResolutionService blockIdentifierResolutionService,
            IMethodReferenceResolutionService methodReferenceResolutionService,
            ICastTypeResolutionService castTypeResolutionService)
        {
            this.mBlockIdentifierResolutionService = blockIdentifierResolutionService;
            this.mMethodReferenceResolutionService = methodReferenceResolutionService;
            this.mCastTypeResolutionService = castTypeResolutionService;
        }

        public void Initialize(ISyntaxCreationSession session)
        {
            this.mSession = session ?? throw new ArgumentNullException(nameof(session));
        }

        /// <summary>
        /// The branches are tested in order and the first match decides the form of the reference.
        /// </summary>
        public Syntax GetPortSyntax(IConnectionPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            string portMemberName = this.mBlockIdentifierResolutionService.GetPortMemberName(port);

            // The host is nested inside a parent connectable, so the reference is the parent
            // port's expression followed by member access. For example, a parent syntax "(Foo)a.b"
            // with cast Foo, a method host named Run and port member x gives "a.b.Run().x",
            // carrying this port's own cast.
            if (port.ConnectableHost.ParentConnectableHost != null)
            {
                // Point to the parent port as a grouped port
                IConnectionBlock parentBlock = this.mSession.Document.Objects
                    .OfType<IConnectionBlock>()
                    .Single(b => b.Connectable == port.ConnectableHost.ParentConnectableHost);

                IConnectionPort parentPort = parentBlock.GetPorts().FirstOrDefault(
                    p => p.MemberName == port.ConnectableHost.ParentMemberName);

                if (parentPort == null)
                {
                    throw new ApplicationException(
                        $"Could not find parent port for '{port.ConnectableHost.ParentMemberName}' in '{port.ConnectableHost.ParentConnectableHost.MemberInfo.Name}'");
                }

                // The recursion climbs one nesting level per call and stops at a port whose host
                // has no parent.
                var parentPortSyntax = this.GetPortSyntax(parentPort);
                // The parent's cast is dropped so that only the final member access carries a
                // cast, not the middle of the chain.
                string valueWithoutCast = GetSyntaxValueWithoutCast(parentPortSyntax);
                string invokePart = string.Empty;
                if (port.ConnectableHost is IConnectableMethod method && method.MemberInfo != null)
                {
                    invokePart = $".{method.MemberInfo.Name}()";
                }

                string castTypeName = this.GetParameterCastTypeName(port.ConnectionBlock, portMemberName);

                return new IdentifierSyntax(valueWithoutCast + invokePart + $".{portMemberName}", castTypeName);
            }

            // A method block is referenced through its invocation identifier plus the port member
            // name, with the cast taken from the matching parameter prototype.
            if (port.ConnectionBlock.Connectable is IConnectableMethod)
            {
                // This is the block's first registered syntax. It is null if the block has no
                // syntax yet, and the cast throws if that syntax is not a MethodInvokeSyntax.
                var methodInvokeSyntax = (MethodInvokeSyntax)this.mSession.GetSyntax(port.ConnectionBlock);
                // For a direct reference, a missing invocation gives null. An invocation that
                // already has a parent is passed to the reference service and its result is
                // returned instead. One with no parent falls through to the reference form below.
                if (this.mMethodReferenceResolutionService.ShouldDirectlyReference(port))
                {
                    if (methodInvokeSyntax == null)
                    {
                        return null;
                    }

                    if (methodInvokeSyntax.Parent != null)
                    {
                        return this.mMethodReferenceResolutionService.RetrieveAndRemoveSyntax(methodInvokeSyntax);
                    }
                }

                string castTypeName = this.GetParameterCastTypeName(port.ConnectionBlock, portMemberName);
                return new InvokeReferenceSyntax(
                    new IdentifierSyntax(((TokenSyntax)methodInvokeSyntax.Identifier).Value, castTypeName),
                    new IdentifierSyntax(portMemberName));
            }

            // Entry points and labels are referenced by their alias or label name paired with the
            // port member name.
            if (port.ConnectionBlock.Connectable is EntryPoint entryPoint)
            {
                return new ParameterIdentifierSyntax(entryPoint.AliasName, portMemberName);
            }

            if (port.ConnectionBlock.Connectable is LabelHost label)
            {
                return new ParameterIdentifierSyntax(label.LabelName, portMemberName);
            }

            // Every other block falls back to an identifier resolved from the port and the current
            // automation id.
            string portIdentifierName = this.mBlockIdentifierResolutionService.GetIdentifierName(port, this.mSession.AutomationId);
            return new IdentifierSyntax(portIdentifierName);
        }

        /// <summary>
        /// Unlike GetPortSyntax, a null port gives null here rather than an exception.
        /// </summary>
        public Syntax GetAssignmentSyntax(IConnectionPort port)
        {
            if (port == null)
            {
                return null;
            }

            // An edited value on the fitting block takes priority over any incoming link.
            if (port.FittingBlock is IEditableFittingBlock editable && editable.Edited)
            {
                object value = editable.GetEditValue();
                if (value is SensitiveData sensitiveData)
                {
                    // Get the decrypted value of the secure string to apply it in the Syntax.
                    string decryptedValue = sensitiveData.Data.FromSecureString();
                    return new StringLiteralSyntax(decryptedValue);
                }

                return this.CreateLiteralSyntax(value, editable.TypeToEdit);
            }

            // Only the first incoming link is used, and any further links are ignored.
            IAutomationLink link = port.IncomingLinks.FirstOrDefault();
            if (link == null)
            {
                // A port with no edit and no link yields a NotConnectedSyntax marker rather than
                // null.
                return new NotConnectedSyntax();
            }

            return this.GetPortSyntax(link.FromConnectionPort);
        }

        /// <summary>
        /// The literal kind follows the declared edit type, not the runtime type of the value. A
        /// null value gives null text to the numeric, boolean and date forms.
        /// </summary>
        private LiteralSyntax CreateLiteralSyntax(object value, Type typeToEdit)
        {
            if (typeToEdit == typeof(int) || typeToEdit == typeof(short) || typeToEdit == typeof(long))
            {
                return new NumericLiteralSyntax(value?.ToString());
            }

            if (typeToEdit == typeof(bool))
            {
                return new BooleanLiteralSyntax(value?.ToString());
            }

            if (typeToEdit == typeof(DateTime))
            {
                return new DateTimeLiteralSyntax(value?.ToString());
            }

            // If the edit type is Color but the value is not a Color, such as null, the value
            // falls through to a string literal.
            if (typeToEdit == typeof(System.Drawing.Color) && value is System.Drawing.Color color)
            {
                return new ColorLiteralSyntax(color);
            }

            return new StringLiteralSyntax(value);
        }

        /// <summary>
        /// Builds a to-do declaration from an identifier, a parameter list taken from the block's
        /// dynamic method, and an initializer that sets Description. The cast below throws if
        /// MemberInfo is not a DynamicMethodInfo.
        /// </summary>
        public ToDoSyntax CreateToDoSyntax(IToDoMethodBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            IdentifierSyntax identifierSyntax =
                new IdentifierSyntax(this.mBlockIdentifierResolutionService.GetIdentifierName(block, this.mSession.AutomationId));

            var parameters = new ParameterListDeclarationSyntax();

            var method = (DynamicMethodInfo)block.Connectable.MemberInfo;
            foreach (ParameterInfo parameterInfo in method.GetParameters())
            {
                // Only out parameters get the Out modifier, and every other parameter gets None.
                Torrovio.RASL.Syntax.ParameterModifier modifier = parameterInfo.IsOut ? Torrovio.RASL.Syntax.ParameterModifier.Out : Torrovio.RASL.Syntax.ParameterModifier.None;
                parameters.AddParameter(
                    new ParameterDeclarationSyntax(
                        modifier,
                        parameterInfo.ParameterType.ToString(),
                        parameterInfo.Name));
            }

            var initialization = new InitializerSyntax();
            initialization.AddAssignment(
                new AssignmentSyntax(
                    "Description",
                    new StringLiteralSyntax(block.Description)));

            var toDoSyntax = new ToDoSyntax(identifierSyntax, parameters, initialization);
            toDoSyntax.AddEndOfStatement();
            return toDoSyntax;
        }

        /// <summary>
        /// Only the first method prototype that has a parameter list is searched. The port member
        /// name must match a parameter name exactly under ordinal, case-sensitive comparison. A
        /// null at any step returns null.
        /// </summary>
        private string GetParameterCastTypeName(IConnectionBlock block, string memberName)
        {
            MemberPrototype proto = block?.Connectable
                                      ?.MemberPrototypes
                                      ?.ToList()
                                      ?.FirstOrDefault(
                                          p => p.MemberType == MemberTypes.Method && p.Signature?.ParameterPrototype != null);
            if (proto == null)
            {
                return null;
            }

            foreach (ParameterPrototype paramProto in proto.Signature.ParameterPrototype)
            {
                if (string.Equals(paramProto.ParamName, memberName, StringComparison.Ordinal))
                {
                    return this.mCastTypeResolutionService.ResolveCastTypeFullName(paramProto.CastTypeName);
                }
            }

            return null;
        }

        /// <summary>
        /// Identifiers return their Value directly. Other cast-bearing syntax is rendered to text
        /// and a leading "(Type)" prefix is removed when present, so "(Int32)x.y" with cast Int32
        /// becomes "x.y". Anything else is returned as its rendered text.
        /// </summary>
        private static string GetSyntaxValueWithoutCast(Syntax syntax)
        {
            if (syntax is IdentifierSyntax identifier)
            {
                return identifier.Value;
            }

            if (syntax is ICastTypeNameSyntax castType
                && castType.CastTypeName != null
                && !string.IsNullOrWhiteSpace(castType.CastTypeName))
            {
                string castPrefix = "(" + castType.CastTypeName + ")";
                string syntaxText = $"{syntax}";

                return syntaxText.StartsWith(castPrefix, StringComparison.Ordinal)
                    ? syntaxText.Substring(castPrefix.Length)
                    : syntaxText;
            }

            return $"{syntax}";
        }
    }
}
