/*
 * Reads a use-key statement back onto a block: the reverse of UseKeyBlockSyntaxHelper.
 * ApplyUseKeyToBlock takes the assignment values as text, chooses an existing KeyInfo or creates
 * one, updates it, and writes the whole key list back through the host helper service. For keys
 * that are not upstream it selects the key on the block's key-fitting block. For smart keys it
 * restores the Value port through the syntax processor helper.
 */
using System;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IUseKeyRestorationService), ServiceType.Transient, SupportedContainers.Absolute)]
    public class UseKeyRestorationService : IUseKeyRestorationService
    {
        private readonly IConnectableHostHelperService mConnectableHostHelperService;

        public UseKeyRestorationService(IConnectableHostHelperService connectableHostHelperService)
        {
            mConnectableHostHelperService = connectableHostHelperService;
        }

        /// <summary>
        /// The block check comes first, so a null block or host returns silently even when
        /// useKeySyntax is null; a null syntax throws only for a usable block.
        /// </summary>
        public void ApplyUseKeyToBlock(IConnectionBlock block, UseKeySyntax useKeySyntax, ISyntaxProcessorHelper syntaxProcessorHelper)
        {
            if (block?.ConnectableHost == null)
            {
                return;
            }

            if (useKeySyntax == null)
            {
                throw new ArgumentNullException(nameof(useKeySyntax));
            }

            ConnectableHost connectableHost = block.ConnectableHost;
            // Missing assignments yield null for that value.
            string keyName = GetAssignmentValue(useKeySyntax, nameof(KeyInfo.KeyName));
            string keyTypeText = GetAssignmentValue(useKeySyntax, nameof(KeyInfo.KeyType));
            string keyObjectTypeName = GetAssignmentValue(useKeySyntax, nameof(KeyInfo.KeyObjectTypeName));
            string setUpstreamText = GetAssignmentValue(useKeySyntax, nameof(KeyInfo.SetUpstream));

            // Unknown or missing text falls back to Static; for example "smart" gives Smart.
            CloneKeyType keyType = ParseKeyType(keyTypeText);
            // Only "true", ignoring case, sets upstream; a missing value means false.
            bool setUpstream = string.Equals(setUpstreamText, "true", StringComparison.OrdinalIgnoreCase);

            // With a name: exact ordinal match first, else the first unnamed key; without a name,
            // FindMatchingKeyInfo chooses. Example: keys "A" and "" with name "B" reuse the
            // unnamed entry, which is renamed to B below.
            KeyInfo keyInfo = string.IsNullOrWhiteSpace(keyName)
                ? FindMatchingKeyInfo(connectableHost)
                : connectableHost.KeyInfos.Cast<KeyInfo>().FirstOrDefault(k => string.Equals(k.KeyName, keyName, StringComparison.Ordinal))
                  ?? connectableHost.KeyInfos.Cast<KeyInfo>().FirstOrDefault(k => string.IsNullOrWhiteSpace(k.KeyName));
            // When nothing is found, a new KeyInfo is created and appended below.
            keyInfo = keyInfo ?? new KeyInfo();
            // A key without its own clone context inherits the host's.
            if (keyInfo.CloneContextId == null || ComponentIdentity.IsNullOrEmpty(keyInfo.CloneContextId))
            {
                keyInfo.CloneContextId = connectableHost.CloneContextId;
            }

            // A blank name keeps the existing key name.
            if (!string.IsNullOrWhiteSpace(keyName))
            {
                keyInfo.KeyName = keyName;
            }

            // Type and upstream are always overwritten; the object type name only when one was
            // written.
            keyInfo.KeyType = keyType;
            keyInfo.SetUpstream = setUpstream;
            if (!string.IsNullOrWhiteSpace(keyObjectTypeName))
            {
                keyInfo.KeyObjectTypeName = keyObjectTypeName;
            }

            // A reused entry keeps its position and a new one is appended; the whole array is then
            // handed to the helper service.
            var keyInfos = connectableHost.KeyInfos.Cast<KeyInfo>().ToList();
            int existingIndex = keyInfos.FindIndex(k => ReferenceEquals(k, keyInfo));
            if (existingIndex >= 0)
            {
                keyInfos[existingIndex] = keyInfo;
            }
            else
            {
                keyInfos.Add(keyInfo);
            }

            mConnectableHostHelperService.SetKeyInfos(connectableHost, keyInfos.ToArray());

            // Only for non-upstream keys on a concrete ConnectionBlock that has a KeyFittingBlock.
            if (!keyInfo.SetUpstream && block is ConnectionBlock cBlock && cBlock.KeyFittingBlock != null)
            {
                cBlock.KeyFittingBlock.SelectKey(keyInfo.CloneContextId);
            }

            //Restore smartKey Value port link if Value assignment exists
            AssignmentSyntax valueAssignment = useKeySyntax.GetAssignment("Value");
            // A Value assignment is ignored unless the key type is Smart.
            if (valueAssignment != null && keyType == CloneKeyType.Smart)
            {
                ProcessSmartKeyValueConnection(block, keyInfo, valueAssignment, syntaxProcessorHelper);
            }
        }

        /// <summary>
        /// No keys gives null; one key is returned whatever its context. With several keys, the one
        /// whose clone context equals the host's is chosen, which can be null and lead to a new
        /// KeyInfo. If the host has no context, the first key is used.
        /// </summary>
        private static KeyInfo FindMatchingKeyInfo(ConnectableHost host)
        {
            if (host.KeyInfos.Count == 0)
            {
                return null;
            }

            if (host.KeyInfos.Count == 1)
            {
                return host.KeyInfos[0];
            }

            ComponentIdentity cloneContextId = host.CloneContextId;
            if (cloneContextId != null && !ComponentIdentity.IsNullOrEmpty(cloneContextId))
            {
                return host.KeyInfos.Cast<KeyInfo>().FirstOrDefault(k => k.CloneContextId == cloneContextId);
            }

            return host.KeyInfos[0];
        }

        /// <summary>
        /// Accepts identifier or literal right-hand sides; anything else, or a missing assignment,
        /// gives null.
        /// </summary>
        private static string GetAssignmentValue(UseKeySyntax useKeySyntax, string propertyName)
        {
            AssignmentSyntax assignment = useKeySyntax.GetAssignment(propertyName);
            if (assignment?.Right is IdentifierSyntax identifierSyntax)
            {
                return identifierSyntax.Value;
            }

            if (assignment?.Right is LiteralSyntax literalSyntax)
            {
                return literalSyntax.Value?.ToString();
            }

            return null;
        }

        private static CloneKeyType ParseKeyType(string keyTypeText)
        {
            if (Enum.TryParse(keyTypeText, true, out CloneKeyType parsedType))
            {
                return parsedType;
            }

            return CloneKeyType.Static;
        }

        private static void ProcessSmartKeyValueConnection(IConnectionBlock block, KeyInfo keyInfo, AssignmentSyntax valueAssignment, ISyntaxProcessorHelper syntaxProcessorHelper)
        {
            // Same port-name scheme as the generator, so the port found is the one that produced
            // the Value assignment.
            string portName = ConnectableHost.BuildSmartKeyPropName(keyInfo.CloneContextId, keyInfo.KeyName, "Value");
            IConnectionPort connectionPort = block.GetPort(portName, MemberTypes.Property, true, ComponentIdentity.Empty);
            // If no such port exists, the Value assignment is skipped.
            if (connectionPort == null)
            {
                return;
            }

            // The helper applies the assignment's right side to the port, restoring its data link.
            syntaxProcessorHelper.ProcessPortDataAssignment(connectionPort, portName, valueAssignment.Right);
        }
    }
}
