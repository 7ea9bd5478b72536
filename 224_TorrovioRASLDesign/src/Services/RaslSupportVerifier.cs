/*
 * Checks whether an automation can be turned into RASL or only into a description. Both public
 * checks share InternalCanGenerate, which loads the automator's design document and requires every
 * block to have a block syntax creator from this assembly. The RASL check also runs the property
 * assignment builder over each local component.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.BlockSyntaxCreators;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Design;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IRaslSupportVerifier), ServiceType.Runtime, SupportedContainers.RaltaRix)]
    public class RaslSupportVerifier : IRaslSupportVerifier
    {
        private readonly IServiceDiscovery mServiceDiscovery;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentPropertySyntaxHelper mComponentPropertySyntaxHelper;
        private readonly ISyntaxCreationHelper mSyntaxCreationHelper;
        /// <summary>
        /// Filled lazily by the first check that reaches a loaded document, and reused by every
        /// later call.
        /// </summary>
        private IEnumerable<IBlockSyntaxCreator> mSyntaxCreators;
        
        public RaslSupportVerifier(IServiceDiscovery serviceDiscovery, IComponentDictionaryService componentDictionaryService,
            IComponentPropertySyntaxHelper componentPropertySyntaxHelper, ISyntaxCreationHelper syntaxCreationHelper)
        {
            mServiceDiscovery = serviceDiscovery;
            mComponentDictionaryService = componentDictionaryService;
            mComponentPropertySyntaxHelper = componentPropertySyntaxHelper;
            mSyntaxCreationHelper = syntaxCreationHelper;
        }

        public bool CanGenerateRasl(ComponentIdentity automationId)
        {
            return InternalCanGenerate(automationId, true);
        }

        public bool CanGenerateDescription(ComponentIdentity automationId)
        {
            return InternalCanGenerate(automationId, false);
        }

        /// <summary>
        /// validateRasl selects the extra local-component pass, which only CanGenerateRasl
        /// requests.
        /// </summary>
        private bool InternalCanGenerate(ComponentIdentity automationId, bool validateRasl)
        {
            // Make sure the passed componment identity is not null
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException("automationId");

            //  Get the automator and automation document
            IAutomator automator = mComponentDictionaryService.GetDesignComponent<IAutomator>(automationId, true);
            // An automator that is missing or has no design-time document yields false rather than
            // an exception.
            if (!(automator is {AutomationDocument: IDesignAutomationDocument doc}))
                return false;

            //  At design time we need to do a lot of slow work and all of the syntax processors on our local
            //  assembly
            if (mSyntaxCreators == null)
            {
                // Materialised with ToList so that service discovery runs only once per instance.
                mSyntaxCreators = mServiceDiscovery.GetServices<IBlockSyntaxCreator>(GetType().Assembly.GetName().Name, true).ToList();
            }

            //  Make sure that we have syntax processors Handling every block
            foreach (IConnectionBlock block in doc.GetBlocks())
            {
                // A single block that no creator handles makes the whole automation unsupported.
                if (!mSyntaxCreators.Any(creator => creator.HandlesBlock(block)))
                    return false;
            }

            if (validateRasl)
            {
                //  We want to statically check that any component assignments are supported
                foreach (IComponent local in mSyntaxCreationHelper.GetLocals(automator))
                {
                    // The NewSyntax is discarded after the call, and any exception thrown by
                    // CreatePropertyAssignments for this local propagates out of the check.
                    NewSyntax newSyntax = new NewSyntax(new IdentifierSyntax(local.GetType().FullName),
                        new IdentifierSyntax("comp"));
                    mComponentPropertySyntaxHelper.CreatePropertyAssignments(newSyntax, local);
                }
            }
            
            // Reaching this point means every block has a creator and, for RASL, every local was
            // processed without an exception.
            return true;
        }
    }
}
