/*
 * Lists the components in an automator's container that count as locals for generated syntax,
 * leaving out the automator and design infrastructure objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Northwoods.Go;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(ISyntaxCreationHelper), ServiceType.Design, SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class SyntaxCreationHelper : ISyntaxCreationHelper
    {
        /// <summary>
        /// Excludes the automator itself, connectable hosts, GoObject diagram objects and type
        /// proxies. The query is deferred, so it reflects the container's components at enumeration
        /// time rather than at call time.
        /// </summary>
        public IEnumerable<IComponent> GetLocals(IAutomator automator)
        {
            if (automator == null)
                throw new ArgumentNullException("automator");

            //  Make sure we exclude the automator type proxies and the candidate objects
            return automator.Container.Components.OfType<IComponent>()
                .Where(c => !(c is IAutomator)
                        && !(c is IConnectableHost)
                        && !(c is GoObject)
                        && !(c is TypeProxy));
        }
    }
}
