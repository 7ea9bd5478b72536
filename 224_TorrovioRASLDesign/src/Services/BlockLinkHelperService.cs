/*
 * Builds and merges the links between connection blocks in an automation design session while
 * script syntax is turned into a diagram. Initialize must run first, because every method that
 * creates a link goes through the stored session and its designer. Execution links chain from a
 * block's execution out port. Data links find their ports by member name and fall back to the
 * decoded form of encoded names. Both kinds return early when an equivalent link already exists.
 * TryCombineProperty folds a property block into the block that executes before it on the same
 * component, reroutes its incoming data links through CreateDataLink, and then passes both blocks
 * to the session.
 */
using System;
using System.Linq;
using System.Reflection;
using Northwoods.Go;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.RASL.Syntax;
using Torrovio.Studio.Shared.Extensions;
using IEditableFittingBlock = RaltaRix.Automation.Design.IEditableFittingBlock;

namespace Torrovio.RASL.Design.Services
{
    /// <summary>
    /// Registers the class as the runtime implementation of IBlockLinkHelperService for both
    /// supported containers.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IBlockLinkHelperService), Torrovio.RaltaRix.ServiceType.Runtime, Torrovio.RaltaRix.SupportedContainers.RaltaRix | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class BlockLinkHelperService : IBlockLinkHelperService
    {
        #region Members

        /// <summary>
        /// Stays null until Initialize runs, so the link-creating methods and TryCombineProperty
        /// require that call first.
        /// </summary>
        private IAutomationCreationSession mSession;

        #endregion

        #region Public methods

        public void Initialize(IAutomationCreationSession session) =>
            mSession = session ?? throw new ArgumentNullException(nameof(session));

        /// <summary>
        /// A block matches when it belongs to the component compId, or is an expression block, and
        /// its member's name equals memberName ignoring case. If the name differs, the member's
        /// alias is tried as is and then in decoded form. For example, memberName "total" matches a
        /// member named "Total". A null block or a block without member info never matches.
        /// </summary>
        public bool BlockMatches(IConnectionBlock block, ComponentIdentity compId, string memberName)
        {
            bool blockMatches = false;
            if (block != null)
            {
                // Expression blocks skip the component check, so only the member name decides
                // whether they match.
                blockMatches = block.Connectable.InstanceUniqueId == compId || block is IExpressionBlock;
                if (blockMatches)
                {
                    var methodDesc = block.Connectable.MemberInfo;
                    if (methodDesc == null)
                        blockMatches = false;
                    else if (!methodDesc.Name.Equals(memberName, StringComparison.OrdinalIgnoreCase))
                    {
                        // fallback to aliasName property if available
                        if (methodDesc is IMutableMember memDesc)
                        {
                            if (memDesc.AliasName != null &&
                                memDesc.AliasName.Equals(memberName, StringComparison.OrdinalIgnoreCase))
                                blockMatches = true;
                            else
                            {
                                // Last fallback: memberName and the alias are compared in their
                                // decoded forms, which lets an encoded name written in script
                                // still find its block.
                                blockMatches = memberName != null &&
                                               RaslMemberNameEncoder.EqualsDecoded(memberName, memDesc.AliasName);
                            }
                        }
                        else
                            blockMatches = false;
                    }
                }
            }

            return blockMatches;
        }

        /// <summary>
        /// Adds an execution link from fromBlock to toBlock's default execution in port. A link to
        /// the block itself is skipped silently, and the new link is marked asynchronous when the
        /// syntax node is async.
        /// </summary>
        public void CreateExecutionLink(IConnectionBlock fromBlock, IConnectionBlock toBlock,
            Syntax.Syntax associatedSyntax)
        {
            if (fromBlock == null)
                throw new ArgumentNullException(nameof(fromBlock));
            if (toBlock == null)
                throw new ArgumentNullException(nameof(toBlock));
            if (associatedSyntax == null)
                throw new ArgumentNullException(nameof(associatedSyntax));

            // No link should exist pointing to itself
            // PBL-6246578 to Fix the issue of self-link existence for in_line calls
            if (fromBlock == toBlock)
                return;

            // The out port is resolved through the session; if none is found, the error is
            // reported as a script exception tied to the syntax.
            IConnectionPort fromPort = mSession.GetBlockExecutionOutPort(fromBlock);
            IConnectionPort toPort = toBlock.DefaultExecutionInPort;

            if (fromPort == null)
                throw new RaslException("Unable to resolve from port.", associatedSyntax);

            // If a link between these exact ports already exists, nothing new is created. An
            // existing link can only be raised to asynchronous here, never lowered back to
            // synchronous.
            var links = fromPort.OutgoingLinks.Where(l => l.ToConnectionPort == toPort);
            if (links.Any())
            {
                // When an already existing link applies to a Syntax which is async and the link is not, then set
                // the link to async.
                if (IsSyntaxAsync(associatedSyntax))
                    links.ForEach(l => l.Asynchronous = true);

                return;
            }

            // If from block has outgoing link, change from port to the height level block's default execution out port     
            IConnectionPort lastfromPort = fromPort.OutgoingLinks.FirstOrDefault(l => l.IsExecutionLink)?.ToBlock
                .DefaultExecutionOutPort;
            // When fromPort already drives an execution link, the new link starts from the out
            // port of the block that link leads to. The new block is therefore appended after that
            // block instead of branching from fromBlock. Only the first such link is followed, one
            // level deep.
            if (lastfromPort != null)
                fromPort = lastfromPort;

            var execLink = mSession.Designer.CreateLink(fromPort, toPort);

            // The designer may return null, so the async flag is applied only to a link that was
            // actually created.
            if (execLink != null && IsSyntaxAsync(associatedSyntax))
                execLink.Asynchronous = true;
        }

        /// <summary>
        /// Looks up the target port on toBlock by property name and delegates to the port-based
        /// overload. toBlock must be a data block, otherwise an exception is thrown.
        /// </summary>
        public void CreateDataLink(IConnectionBlock fromBlock, IConnectionBlock toBlock, string fromProperty,
            string toProperty)
        {
            if (fromBlock == null)
                throw new ArgumentNullException(nameof(fromBlock));
            if (toBlock == null)
                throw new ArgumentNullException(nameof(toBlock));
            if (string.IsNullOrWhiteSpace(fromProperty))
                throw new ArgumentNullException(nameof(fromProperty));
            if (string.IsNullOrWhiteSpace(toProperty))
                throw new ArgumentNullException(nameof(toProperty));

            // check if link already exists from from block method to to block expression
            if (DataLinkExists(fromBlock, toBlock, fromProperty, toProperty))
                return;

            if (!(toBlock is IDataBlock toDataBlock))
                throw new ApplicationException("Block is not a data block");

            IConnectionPort toPort = toDataBlock.GetDataPort(toProperty, true);
            if (toPort == null) throw new ApplicationException("To port not found");

            if (toPort.FittingBlock is IEditableFittingBlock editable && editable.Edited)
                editable.ResetChanges();

            CreateDataLink(fromBlock, toPort, fromProperty, toProperty);
        }

        /// <summary>
        /// Creates a data link from a property of fromBlock to an already resolved target port,
        /// returning early when the same property pair is already linked.
        /// </summary>
        public void CreateDataLink(IConnectionBlock fromBlock, IConnectionPort toPort, string fromProperty,
            string toProperty)
        {
            if (fromBlock == null)
                throw new ArgumentNullException(nameof(fromBlock));
            if (toPort == null)
                throw new ArgumentNullException(nameof(toPort));
            if (string.IsNullOrWhiteSpace(fromProperty))
                throw new ArgumentNullException(nameof(fromProperty));
            if (string.IsNullOrWhiteSpace(toProperty))
                throw new ArgumentNullException(nameof(toProperty));

            // If the literal name has no port but its decoded form does, the decoded name replaces
            // fromProperty. The duplicate check and the link creation below then use the name the
            // block actually exposes.
            if (fromBlock is IDataBlock fromDataBlock && fromDataBlock.GetDataPort(fromProperty, false) == null)
            {
                // Dataset columns can be referenced using encoded names in RSL.
                // Blocks expose object properties using decoded names.
                string decodedName = RaslMemberNameEncoder.Decode(fromProperty);
                if (fromDataBlock.GetDataPort(decodedName, false) != null)
                    fromProperty = decodedName;
            }

            if (DataLinkExists(fromBlock, toPort.ConnectionBlock, fromProperty, toProperty))
                return;

            if (toPort.FittingBlock is IEditableFittingBlock editable && editable.Edited)
                editable.ResetChanges();

            // Data blocks are linked by property name through the designer. Other blocks need an
            // explicit readable property port found below.
            if (fromBlock is IDataBlock dataBlock)
            {
                mSession.Designer.CreateDataLink(dataBlock, fromProperty, toPort);
                return;
            }

            // in case of asynchronous call return is type of Task<T> and tasks resolved as property i.e. T.Result
            var readableProps = fromBlock.GetPorts().Where(p =>
                p.IsDataPort && p.MemberInfo is PropertyInfo pi && pi.CanRead);
            string decodedFromProperty = RaslMemberNameEncoder.Decode(fromProperty);
            // Candidates are tried in this order: exact member name, decoded name, then alias, raw
            // or decoded. The first readable data port that matches wins.
            var fromPort = readableProps.FirstOrDefault(p =>
                p.MemberName == fromProperty ||
                p.MemberName == decodedFromProperty ||
                p.MemberInfo is IMutableMember mutableMember &&
                (mutableMember.AliasName == fromProperty || mutableMember.AliasName == decodedFromProperty));
            if (fromPort == null) throw new ApplicationException("From port not found");

            mSession.Designer.CreateDataLink(fromPort, toPort);
        }

        /// <summary>
        /// Returns false with combinedBlock null when the blocks cannot be merged. On success it
        /// returns true and combinedBlock is the preceding block that now also holds toBlock's
        /// property.
        /// </summary>
        public bool TryCombineProperty(IConnectionBlock toBlock, out IConnectionBlock combinedBlock)
        {
            if (toBlock == null)
                throw new ArgumentNullException(nameof(toBlock));

            combinedBlock = null;

            // BRS-8538 Prevent combining blocks if the "To" block has keyinfos
            if (toBlock.ConnectableHost?.KeyInfos is { Count: > 0 })
                return false;

            // Check for existence of execution block type incoming to "To" Block.
            IConnectionBlock fromBlock =
                toBlock.IncomingLinks.FirstOrDefault(l => l.IsExecutionLink)?.FromBlock;

            // if to block has incoming execution link then only combine property else not.
            if (fromBlock == null)
                return false;

            // if "From" Connectable is not an IConnectableProperties, it means it is not a property against a component, so we can't combine it with the "To" Connectable.
            if (fromBlock.Connectable is not IConnectableProperties fromConnectable ||
                toBlock.Connectable is not IConnectableProperties toConnectable)
                return false;
            // Both properties against the same component must have the same SubProperty to be combined,
            // otherwise they may be different properties of the same component and we should not combine them.
            if (!string.Equals(fromConnectable.SubProperty, toConnectable.SubProperty, StringComparison.Ordinal))
                return false;

            // The merge needs both properties to belong to the same component instance and to
            // carry member info.
            if (fromBlock.Connectable.InstanceUniqueId != toBlock.Connectable.InstanceUniqueId)
                return false;
            if (fromBlock.Connectable.MemberInfo == null || toBlock.Connectable.MemberInfo == null)
                return false;

            // First the MemberInfos are downcast as PropertyInfos
            PropertyInfo fromPropInfo = (PropertyInfo)fromBlock.Connectable.MemberInfo;
            // A boolean property on the preceding block is never combined.
            if (fromPropInfo.PropertyType == typeof(bool))
                return false;
            PropertyInfo toMember = (PropertyInfo)toBlock.Connectable.MemberInfo;

            // prevent self-link:
            if (fromPropInfo == toMember)
                return false;

            // prevent duplicating data links
            if (toBlock.IncomingLinks.Any(l => l.IsDataLink && l.FromBlock == fromBlock))
                return false;

            // # RASL MOD
            // Store reference to "From" block's member's Prototype in order to copy the cast type to the "To" blocks member.
            MemberPrototype fromMemberPrototype = fromBlock.Connectable?.MemberPrototypes?.ToList()?.FirstOrDefault(
                prototype =>
                    string.Equals(prototype.MemberName, fromPropInfo.Name, StringComparison.Ordinal));

            ((IAddBlockMember)fromBlock).AddMembers([toMember]);

            // # RASL MOD
            // After the member was added in above step... Lookup the member's prototype, and set set its cast type
            // to the "From" block's cast type.
            if (fromMemberPrototype != null && !string.IsNullOrWhiteSpace(fromMemberPrototype.CastTypeName))
            {
                // This lookup comes after AddMembers, because the new member's prototype exists
                // only once the member has been added. It then receives the preceding member's
                // cast type.
                MemberPrototype toPrototype = fromBlock.Connectable?.MemberPrototypes?.ToList()?.FirstOrDefault(
                    prototype =>
                        string.Equals(prototype.MemberName, toMember.Name, StringComparison.Ordinal));
                if (toPrototype != null)
                    toPrototype.CastTypeName = fromMemberPrototype.CastTypeName;
            }

            // if the "To" block has any data links, then connect them to the combined property.
            foreach (IAutomationLink link in toBlock.IncomingLinks.Where(l => l.IsDataLink))
                CreateDataLink(link.FromBlock, fromBlock, link.FromConnectionPort.MemberName, toMember.Name);

            // Copies the edit value of toBlock's fitting for this member into the matching fitting
            // on the combined block. If toBlock has no such fitting, the value passed is null.
            if (!string.IsNullOrWhiteSpace(toConnectable.DefaultValues))
            {
                var toFitting = (toBlock as IStandardConnectionBlock)?.GetBodyFittings()
                    .FirstOrDefault(f => f is IEditableFittingBlock && f.DefaultMemberName == toMember.Name);
                object value = (toFitting as IEditableFittingBlock)?.GetEditValue();
                var fromFitting = (fromBlock as IStandardConnectionBlock)?.GetBodyFittings()
                    .FirstOrDefault(f => f is IEditableFittingBlock && f.DefaultMemberName == toMember.Name);
                if (fromFitting is IEditableFittingBlock toEditable)
                    toEditable.SetDefaultValue(value);
            }

            // The session is given both blocks only after all members, links and defaults have
            // been moved onto fromBlock.
            mSession.AddToBlock(fromBlock, toBlock);

            combinedBlock = fromBlock;

            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Names are compared exactly, with ordinal case, unlike BlockMatches. The links are read
        /// from the Go port behind the default execution out port.
        /// </summary>
        private bool DataLinkExists(IConnectionBlock fromBlock, IConnectionBlock toBlock,
            string fromProperty, string toProperty)
        {
            var links = ((IGoPort)fromBlock.DefaultExecutionOutPort).Links.Cast<IAutomationLink>();
            return links
                .Where(l => l.ToBlock == toBlock && l.IsDataLink)
                .Any(l => l.ToConnectionPort.MemberName == toProperty && l.FromConnectionPort.MemberName == fromProperty);
        }

        /// <summary>
        /// Only a SyntaxNode carries an async flag; any other syntax counts as synchronous.
        /// </summary>
        private bool IsSyntaxAsync(Torrovio.RASL.Syntax.Syntax syntax)
        {
            bool isAsync = false;
            if (syntax is SyntaxNode syntaxNode)
                isAsync = syntaxNode.IsAsync;

            return isAsync;
        }

        #endregion
    }
}
