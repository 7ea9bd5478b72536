/*
 * Turns a connection block's key configuration into RASL syntax. For each KeyInfo on the block's
 * host it builds one use-key statement, and it can add a catch section that routes a key-not-found
 * exception into the block's ExceptionThrown port. Initialize must run first: the session, block
 * syntax helper and identifier resolver it stores are used for smart-key values and exception
 * bodies. The assignment names written here (KeyName, KeyType, KeyObjectTypeName, SetUpstream,
 * Value) are the ones UseKeyRestorationService reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IUseKeyBlockSyntaxHelper), ServiceType.Transient, SupportedContainers.Absolute)]
    public class UseKeyBlockSyntaxHelper : IUseKeyBlockSyntaxHelper
    {
        /// <summary>
        /// Null until Initialize is called; the exception and smart-key paths dereference these
        /// fields.
        /// </summary>
        private ISyntaxCreationSession mSession;
        private IBlockSyntaxHelper mBlockSyntaxHelper;
        private IBlockIdentifierResolutionService mBlockIdentifierResolutionService;

        public void Initialize(ISyntaxCreationSession session, IBlockSyntaxHelper blockSyntaxHelper, IBlockIdentifierResolutionService blockIdentifierResolutionService)
        {
            mSession = session;
            mBlockSyntaxHelper = blockSyntaxHelper;
            mBlockIdentifierResolutionService = blockIdentifierResolutionService;
        }

        /// <summary>
        /// Appends every statement to bodySyntax and returns only the first one; returns null and
        /// appends nothing when the block, host or keys are missing. Example: two KeyInfos give two
        /// appended statements, and the first is returned.
        /// </summary>
        public UseKeySyntax CreateUseKeySyntax(IConnectionBlock block, BodySyntax bodySyntax, string targetIdentifierName)
        {
            //attach key statements
            if (block?.ConnectableHost == null)
            {
                return null;
            }

            var keyInfos = block.ConnectableHost.KeyInfos;
            if (keyInfos == null || keyInfos.Count == 0)
            {
                return null;
            }

            UseKeySyntax firstUseKeySyntax = null;
            foreach (KeyInfo keyInfo in keyInfos)
            {
                // Each statement gets its own target identifier node.
                var targetIdentifier = new IdentifierSyntax(targetIdentifierName);
                var useKeySyntax = new UseKeySyntax(targetIdentifier);

                AddKeyPropertyAssignment(useKeySyntax, "KeyName", keyInfo.KeyName);
                // Writes the enum name, for example Smart, which ParseKeyType reads back ignoring
                // case.
                AddKeyPropertyAssignment(useKeySyntax, "KeyType", keyInfo.KeyType.ToString());

                // Omitted when blank, so restoring keeps the KeyInfo's existing object type name.
                if (!string.IsNullOrWhiteSpace(keyInfo.KeyObjectTypeName))
                {
                    AddKeyPropertyAssignment(useKeySyntax, "KeyObjectTypeName", keyInfo.KeyObjectTypeName);
                }

                // Written lowercase as "true" or "false"; restoration treats only "true" as set.
                AddKeyPropertyAssignment(useKeySyntax, "SetUpstream", keyInfo.SetUpstream.ToString().ToLowerInvariant());

                // Only smart keys can get a Value assignment.
                if (keyInfo.KeyType == CloneKeyType.Smart)
                {
                    AddSmartKeyValueAssignments(block, useKeySyntax, keyInfo);
                }

                useKeySyntax.AddEndOfStatement();
                bodySyntax.Add(useKeySyntax);
                if (firstUseKeySyntax == null)
                {
                    firstUseKeySyntax = useKeySyntax;
                }
            }

            return firstUseKeySyntax;
        }

        /// <summary>
        /// Adds nothing unless the host handles exceptions and the block exposes an ExceptionThrown
        /// event port.
        /// </summary>
        public void CreateKeyExceptionSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            if (block?.ConnectableHost == null)
            {
                return;
            }

            //attach exception routing
            if (!block.ConnectableHost.ExceptionsHandled)
            {
                return;
            }

            IConnectionPort exceptionThrowingPort = block.GetPort("ExceptionThrown", MemberTypes.Event, false, null);
            if (exceptionThrowingPort == null)
            {
                return;
            }

            var exceptionBodySyntax = new BodySyntax();
            // The port's child syntax goes into its own body, which then becomes the handler for
            // KeyNotFoundException inside a catch appended to bodySyntax.
            mBlockSyntaxHelper.CreateChildSyntax(exceptionThrowingPort, exceptionBodySyntax);

            var onSyntax = new OnSyntax(new IdentifierSyntax("KeyNotFoundException"), exceptionBodySyntax);
            var catchSyntax = new CatchSyntax();
            catchSyntax.Body.Add(onSyntax);
            bodySyntax.Add(catchSyntax);
        }

        /// <summary>
        /// The value is stored as an identifier, not a literal; restoration accepts either form.
        /// </summary>
        private static void AddKeyPropertyAssignment(UseKeySyntax useKeySyntax, string propertyName, string value)
        {
            var left = new IdentifierSyntax(propertyName);
            Syntax.Syntax right = new IdentifierSyntax(value);
            var assignment = new AssignmentSyntax(left, right);
            useKeySyntax.AddAssignment(assignment);
        }

        private void AddSmartKeyValueAssignments(IConnectionBlock block, UseKeySyntax useKeySyntax, KeyInfo keyInfo)
        {
            // Only concrete ConnectionBlock instances get a Value assignment.
            if (!(block is ConnectionBlock cBlock))
            {
                return;
            }

            // The port name is built from clone context id, key name and "Value", the same scheme
            // restoration uses to find the port again.
            string portName = ConnectableHost.BuildSmartKeyPropName(keyInfo.CloneContextId, keyInfo.KeyName, "Value");
            IConnectionPort connectionPort = block.GetPort(portName, MemberTypes.Property, true, null);
            // With no port or no incoming link, the Value assignment is left out.
            if (connectionPort == null || !connectionPort.IncomingLinks.Any())
            {
                return;
            }

            // Only the first incoming link is used.
            IAutomationLink incomingLink = connectionPort.IncomingLinks.FirstOrDefault();
            if (incomingLink?.FromConnectionPort == null)
            {
                return;
            }

            // Resolves the identifier of the linked source port within the session's automation; a
            // blank result adds no assignment.
            string incomingBlockIdentifier = mBlockIdentifierResolutionService.GetIdentifierName(incomingLink.FromConnectionPort, mSession.AutomationId);
            if (!string.IsNullOrWhiteSpace(incomingBlockIdentifier))
            {
                var left = new IdentifierSyntax("Value");
                string value = incomingBlockIdentifier;
                Syntax.Syntax right = new IdentifierSyntax(value);
                var assignment = new AssignmentSyntax(left, right);
                useKeySyntax.AddAssignment(assignment);
            }
        }
    }
}
