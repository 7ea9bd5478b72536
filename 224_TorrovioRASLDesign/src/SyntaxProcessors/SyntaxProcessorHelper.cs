/*
 * Turns RASL syntax into connection blocks and wires their execution and data links during an
 * automation creation session. Initialize must run first: every other method reads mSession, and
 * the link, event and identifier services are given the same session. ProcessChildSyntax finds or
 * creates the block for a syntax and joins it to the execution chain. ProcessDataAssignment either
 * stores a literal or enum value as a fitting default (TrySetEditValue) or hands off to
 * ProcessPortDataAssignment, which builds the source block through ProcessChildSyntax and creates
 * a data link. ExecutePropertyAssignment writes initializer values straight onto a component.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using Torrovio.Core.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using Torrovio.Studio.Shared.Extensions;

using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    [ServiceAttribute(typeof(ISyntaxProcessorHelper), ServiceType.Singleton, SupportedContainers.Automation)]
    public class SyntaxProcessorHelper : ISyntaxProcessorHelper {
        private readonly ITypeConversionService mConversionService;
        private readonly IMemberService mMemberService;
        private readonly IFittingHelperService mFittingHelperService;
        private readonly IBlockLinkHelperService mBlockLinkHelperService;
        private readonly IBlueDotService mBlueDotService;
        private readonly ISyntaxIdentifierResolutionService mSyntaxIdentifierResolutionService;
        /// <summary>
        /// Null until Initialize is called; the other public methods dereference it without a
        /// check.
        /// </summary>
        private IAutomationCreationSession mSession;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxProcessorHelper"/> class.
        /// </summary>
        /// <param name="conversionService">Converts values to different .NET types.</param>
        /// <param name="memberService">The member service.</param>
        /// <param name="fittingHelperService">Service for creating fittings.</param>
        /// <param name="blockLinkHelperService">Service for creating block to block links.</param>
        /// <param name="blueDotService">Service for resolving event blocks.</param>
        /// <param name="syntaxIdentifierResolutionService">Service for parsing component identifiers.</param>
        public SyntaxProcessorHelper(
            ITypeConversionService conversionService,
            IMemberService memberService,
            IFittingHelperService fittingHelperService,
            IBlockLinkHelperService blockLinkHelperService,
            IBlueDotService blueDotService,
            ISyntaxIdentifierResolutionService syntaxIdentifierResolutionService) {
            mConversionService = conversionService;
            mMemberService = memberService;
            mFittingHelperService = fittingHelperService;
            mBlockLinkHelperService = blockLinkHelperService;
            mBlueDotService = blueDotService;
            mSyntaxIdentifierResolutionService = syntaxIdentifierResolutionService;
        }

        /// <summary>
        /// Stores the session and passes it to the three dependent services so that they all work
        /// against the same session state. A null session throws before any service is touched.
        /// </summary>
        public void Initialize(IAutomationCreationSession session) {
            mSession = session ?? throw new ArgumentNullException("session");
            mBlockLinkHelperService.Initialize(session);
            mBlueDotService.Initialize(session);
            mSyntaxIdentifierResolutionService.Initialize(session);
        }

        /// <summary>
        /// Returns null when no processor is registered for the syntax. Otherwise it reuses an
        /// earlier block where possible, or creates a new one, and adds an execution link only when
        /// the block is the session's last block and still needs one.
        /// </summary>
        public IConnectionBlock ProcessChildSyntax(Syntax syntax)
        {
            if (syntax == null) {
                throw new ArgumentNullException("syntax");
            }
            var processor = mSession.GetProcessor(syntax);
            if (processor == null) {
                return null;
            }
            IConnectionBlock block = null;

            // If the target component has been created we should use the last one that was created.
            if (syntax is IdentifierSyntax identifierSyntax && !(syntax.Parent is AssignmentSyntax)) {
                // Picks the most recent syntax in the session list with the same identifier text.
                // GetBlock then maps that syntax to the block created for it. Identifiers on the
                // left of an assignment skip this reuse.
                var lastOccurenceOfIdentifier = mSession.GetSyntaxList().LastOrDefault(s => s is IdentifierSyntax a && a.Value == identifierSyntax.Value);
                if (lastOccurenceOfIdentifier != null) {
                    block = mSession.GetBlock(lastOccurenceOfIdentifier);
                }
            }

            // If this syntax is a block reference and it will execute then return it.
            if (block?.Connectable is IConnectableProperties &&
                block.WillExecute &&
                mSession.LastBlock.IncomingLinks.Any(l => l.IsExecutionLink && l.FromBlock == block) == true) {
                // The reused block already feeds the session's last block through an execution
                // link, so it is returned as is and no second block or link is made.
                return block;
            }

            // If this is a terminal reference block or was being used in a previous expression, create a new block.
            if (block == null || block.WillExecute || block.OutgoingLinks.Any()) {
                // A reused block is kept only if it does not execute and has no outgoing links;
                // otherwise the processor builds a fresh block.
                block = processor.ProcessSyntax(syntax);
            }
            
            // If the syntax has no execution part just return it.
            if (block == null) {
                return null;
            }

            // When consuming a block just return it.
            if (block != mSession.LastBlock) {
                // A block that is not the session's last block is returned without any execution
                // wiring.
                return block;
            }

            // Connect execution links
            if (block.RequiresExecution && block.ExecutionConnected == false) {
                // The link starts from LastExecutingBlock and is made only when the block needs
                // execution and is not yet connected, so it never gets a duplicate incoming
                // execution link.
                mBlockLinkHelperService.CreateExecutionLink(mSession.LastExecutingBlock, block, syntax);
            }

            return block;
        }

        /// <summary>
        /// Steps run in this order: remap Value to Text, find the port (trying the decoded name if
        /// needed), handle the not-connected case, try a direct edit value, handle a missing port,
        /// and finally create a data link. Only the last step returns a block, which is the source
        /// block; every other path returns null.
        /// </summary>
        public IConnectionBlock ProcessDataAssignment(
            IConnectionBlock assignToBlock, string assignToMemberName, Syntax assignFromSyntax, bool connectLiterals = true) {

            if (assignToBlock == null) {
                throw new ArgumentNullException("assignToBlock");
            }
            if (string.IsNullOrWhiteSpace(assignToMemberName)) {
                throw new ArgumentNullException("assignToMemberName");
            }
            if (assignFromSyntax == null) {
                throw new ArgumentNullException("assignFromSyntax");
            }
            if (assignToBlock is not IDataBlock toBlock) {
                throw new ApplicationException("Block is not a data block");
            }

            // When the target block's member is named Text, the generic "Value" member name refers
            // to Text instead.
            if (assignToMemberName == "Value") {
                if (assignToBlock.Connectable.MemberInfo?.Name == "Text") {
                    assignToMemberName = "Text";
                }
            }

            // Get the port.
            IConnectionPort toPort = toBlock.GetDataPort(assignToMemberName, true);
            if (toPort == null) {
                // Handle encoded property names.
                string decodedName = RaslMemberNameEncoder.Decode(assignToMemberName);
                // The member name is replaced only when the decoded name finds a port, so later
                // steps use the name that actually matched.
                toPort = toBlock.GetDataPort(decodedName, true);
                if (toPort != null) {
                    assignToMemberName = decodedName;
                }
            }
            // A not-connected source resets an edited fitting back to its defaults and creates
            // nothing else.
            if (assignFromSyntax is NotConnectedSyntax && toPort != null) {
                var fittingBlock = toPort.FittingBlock as IEditableFittingBlock;
                if (fittingBlock?.Edited == true) {
                    fittingBlock.ResetChanges();
                }
                return null;
            }
            // A true result means the assignment was fully handled here, including the case where
            // a conversion error was reported, so no link is created.
            if (TrySetEditValue(assignToBlock, assignToMemberName, toPort, assignFromSyntax, connectLiterals)) {
                return null;
            }

            if (toPort == null) {
                // Custom component types can declare properties in RASL before the corresponding
                // block member exists. In that case there is no data port yet, so we return null
                // silently so the rest of the component body still processes.
                if (IsInvalidMemberBlock(assignToBlock)) {
                    return null;
                }
                throw new ApplicationException("To port not found");
            }

            return ProcessPortDataAssignment(toPort, assignToMemberName, assignFromSyntax);
        }

        /// <summary>
        /// The source syntax's processor must implement IDataReferenceSyntaxProcessor, which
        /// supplies the source member name; any other processor throws. Returns the source block
        /// that the new data link starts from.
        /// </summary>
        public IConnectionBlock ProcessPortDataAssignment(IConnectionPort toPort, string assignToMemberName, Syntax assignFromSyntax) {
            if (toPort == null) {
                throw new ArgumentNullException("toPort");
            }
            if (string.IsNullOrWhiteSpace(assignToMemberName)) {
                throw new ArgumentNullException("assignToMemberName");
            }
            if (assignFromSyntax == null) {
                throw new ArgumentNullException("assignFromSyntax");
            }
            var assignFromProcessor = mSession.GetProcessor(assignFromSyntax);
            if (!(assignFromProcessor is IDataReferenceSyntaxProcessor reference)) {
                throw new ApplicationException("Right syntax does not return data");
            }
            var fromMemberName = reference.GetDataMemberName(assignFromSyntax);

            // When the port already has an incoming link from a block and member that match the
            // identifier, the method returns null instead of adding a second identical link.
            if (toPort.IncomingLinks.Any() && assignFromSyntax is IdentifierSyntax assignFromIdentifierSyntax) {

                // The 'to' port already has a link created previously with another code line.
                ComponentIdentity toMemberIdentity;
                string toMemberName;
                mSyntaxIdentifierResolutionService.ParseIdentifier(assignFromIdentifierSyntax, out toMemberIdentity, out toMemberName);
                var alreadyLinked = toPort.IncomingLinks.Any(l => mBlockLinkHelperService.BlockMatches(l.FromBlock, toMemberIdentity, fromMemberName));
                if (alreadyLinked) {
                    return null;
                }
            }

            IConnectionBlock assignFromBlock = ProcessChildSyntax(assignFromSyntax);

            if (fromMemberName == "Value") {
                if (assignFromBlock.Connectable.MemberInfo?.Name == "Text") {
                    // The default data property is Value but for these members it should be Text.
                    fromMemberName = "Text";
                }
            }

            // Create the data link.
            mBlockLinkHelperService.CreateDataLink(assignFromBlock, toPort, fromMemberName, assignToMemberName);
            
            // The caller receives the source block, not the target.
            return assignFromBlock;
        }

        /// <summary>
        /// A null initializer is a no-op. Its assignments are applied one at a time, in their
        /// listed order.
        /// </summary>
        public void ProcessInitializer(IComponent comp, InitializerSyntax initializer) {
            if (initializer is null) { return; }
            if (comp == null) { throw new ArgumentNullException("comp"); }

            foreach (var assignment in initializer.Assignments) {
                ExecutePropertyAssignment(comp, assignment);
            }
        }

        /// <summary>
        /// Id, Name and Sensitive are handled specially; any other name is set by reflection
        /// through the member service. For Id and Name the right side is cast to
        /// StringLiteralSyntax, so any other syntax kind throws InvalidCastException.
        /// </summary>
        public void ExecutePropertyAssignment(IComponent comp, AssignmentSyntax assignmentSyntax) {
            if (comp == null) { throw new ArgumentNullException("comp"); }
            if (assignmentSyntax == null) { throw new ArgumentNullException("assignmentSyntax"); }

            if (!(assignmentSyntax.Left is IdentifierSyntax propName)) {
                throw new ArgumentException("Unexpected left syntax");
            }
            var propertyName = propName.Value;

            if (propertyName == "Id") {
                var idString = (StringLiteralSyntax)assignmentSyntax.Right;
                var componentId = new ComponentIdentity(idString.Value.ToString());
                // The new identity is first forced on the automator, and then the component index
                // service, fetched with its required flag set to true, also has ForceSetId called
                // for the component.
                mSession.Designer.Automator.ForceSetId(comp, componentId);
                IComponentIndexService cis = mSession.Designer.Automator.Site.GetService<IComponentIndexService>(true);
                cis.ForceSetId(comp);
            }
            else if (propertyName == "Name") {
                var nameString = (StringLiteralSyntax)assignmentSyntax.Right;
                comp.Site.Name = nameString.Value.ToString();
            }
            else if (propertyName == "Sensitive") {
                // A right side that is not a boolean literal leaves the Sensitive setting
                // unchanged, with no error.
                if (assignmentSyntax.Right is BooleanLiteralSyntax sensitive) {
                    var s = (bool)sensitive.Value;
                    ExtendedProperty.SetValue(comp, ExtendedProperty.Sensitive, s);
                }
            }
            else {
                object value;
                var propertyInfo = mMemberService.GetProperty(propertyName, comp);
                if (propertyInfo == null) {
                    throw new ApplicationException("Could not find property: '" + propertyName + "' on comp: " + comp.Site?.Name);
                }

                // Literals are normally assigned unchanged. The only exception is Identifiers,
                // which is converted to the property type. Any non-literal is converted from its
                // ToString text.
                if (assignmentSyntax.Right is LiteralSyntax literal) {
                    value = propertyName == "Identifiers" ?
                        mConversionService.ConvertTo(literal.Value, propertyInfo.PropertyType) : literal.Value;
                }
                else {
                    value = mConversionService.ConvertTo(assignmentSyntax.Right.ToString(), propertyInfo.PropertyType);
                }
                propertyInfo.SetValue(comp, value);
            }
        }

        /// <summary>
        /// Every anchored comment block collected so far is stamped with partId. The list is then
        /// cleared, so the next call only sees comments added after this one.
        /// </summary>
        public void ProcessComments(int partId) {
            var anchoredComments = mSession.GetAnchoredCommentBlocks();
            foreach (var comment in anchoredComments) {
                comment.AnchoredPartId = partId;
            }
            mSession.ClearAnchoredCommentBlocks();
        }

        /// <summary>
        /// Returns false when the block is not a standard block, the member has no editable
        /// fitting, the source is an identifier that is not a member name of an enum edit type, or
        /// the source is neither a literal nor an identifier. In those cases the caller goes on to
        /// the port and data-link path. Returns true after a default value is set or a conversion
        /// error is reported.
        /// </summary>
        private bool TrySetEditValue(IConnectionBlock assignToBlock, string assignToMemberName, IConnectionPort toPort, Syntax assignFromSyntax, bool connectLiterals) {
            if (assignToBlock is not IStandardConnectionBlock toBlock) {
                return false;
            }

            // If the fitting is an edit fitting then just set the value.
            if (mFittingHelperService.GetFitting(toBlock, assignToMemberName) is not IEditableFittingBlock editFitting) {
                return false;
            }
            var editType = editFitting.TypeToEdit;
            var assignFromProcessor = mSession.GetProcessor(assignFromSyntax);
            if (assignFromProcessor == null) {
                throw new ApplicationException("Could not find processor");
            }
            // When there is no port, the fitting's default member is used, and its Name becomes
            // the key for the stored default value.
            var toMemberInfo = toPort != null ? toPort.MemberInfo : editFitting.DefaultMemberInfo;
            try {
                object convertedValue;
                if (assignFromSyntax is LiteralSyntax literal) {
                    convertedValue = PrepareValueForMember(literal.Value, toMemberInfo, editType);
                }
                else if (assignFromSyntax is IdentifierSyntax fittingIdentifierSyntax) {
                    if (!editType.IsEnum) {
                        return false;
                    }
                    try {
                        // For an enum edit type, an identifier such as Red is parsed as a member
                        // name. An unknown name throws ArgumentException and an out-of-range
                        // numeric value throws OverflowException; both are caught and return
                        // false.
                        convertedValue = Enum.Parse(editType, fittingIdentifierSyntax.Value);
                    }
                    catch (Exception e) when (e is ArgumentException || e is OverflowException) {
                        return false;
                    }
                }
                else {
                    return false;
                }
                toBlock.SetFittingsDefaultValue(toMemberInfo.Name, convertedValue);
            }
            catch (Exception e) when (e is System.FormatException || e is NotSupportedException || e is ArgumentException) {
                // A failed conversion is shown as a component error and true is returned, so the
                // caller does not try to link the value instead.
                ReportComponentError(toBlock, e.Message);
                return true;
            }
            // When connectLiterals is set and there is a last executing block, the target block is
            // joined to the execution chain after the value is set.
            if (connectLiterals) {
                if (mSession.LastExecutingBlock != null) {
                    mBlockLinkHelperService.CreateExecutionLink(mSession.LastExecutingBlock, assignToBlock, assignFromSyntax);
                }
            }
            return true;
        }

        private void ReportComponentError(IConnectionBlock block, string message) {
            // The error is recorded only when the automator provides component errors and the
            // block's connectable is a component; otherwise it is dropped.
            if (mSession.Designer.Automator is IDesignComponentErrorProvider errorProvider
                && block.Connectable is IComponent component) {
                errorProvider.AddComponentError(component, message, "Exception");
            }
        }

        /// <summary>
        /// Property members convert the value to targetType, or to the property type when
        /// targetType is null. Other members pass strings through Trim('"'), which removes every
        /// leading and trailing quote, so "\"abc\"" becomes abc. Values that are not strings come
        /// back unchanged.
        /// </summary>
        private object PrepareValueForMember(object value, MemberInfo memberInfo, Type targetType = null) {
            if (memberInfo is PropertyInfo propInfo) {
                // If the assignment is of a literal then the value is converted to the type of the property.
                return mConversionService.ConvertTo(value, targetType ?? propInfo.PropertyType);
            }
            if (value is string stringValue) {
                // Always remove surrounding quotes.
                stringValue = stringValue.Trim('"');
                return stringValue;
            }
            return value;
        }

        /// <summary>
        /// True when the connectable has no MemberInfo but at least one member prototype. A null
        /// connectable or null prototypes gives false, because a lifted comparison with null is
        /// false.
        /// </summary>
        private bool IsInvalidMemberBlock(IConnectionBlock block) {
            return block.Connectable?.MemberInfo == null && block.Connectable?.MemberPrototypes?.Count > 0;
        }
    }
}
