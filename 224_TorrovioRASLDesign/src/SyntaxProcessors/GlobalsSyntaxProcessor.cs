/*
 * Applies a globals declaration to the global component container. Each NewSyntax entry in the
 * body is matched by name to an existing global component or, when absent and its type resolves,
 * created through the container's designer host. Its assignment statements other than Id are then
 * executed as property assignments on that component. Afterwards, work is scheduled on the UI
 * thread to either save the globals designer or only mark it dirty, as ShouldSave chooses. No
 * connection block is ever produced: every path returns null.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Threading;
using RaltaRix.Automation.Caching;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    /// <summary>
    /// Registered as a singleton IGlobalsSyntaxProcessor for the design editor container.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IGlobalsSyntaxProcessor), ServiceType.Singleton, SupportedContainers.DesignEditor)]
    public class GlobalsSyntaxProcessor: BaseSyntaxProcessor<GlobalsSyntax>, IGlobalsSyntaxProcessor
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IUIThreadInvoker mUIThreadInvoker;

        public GlobalsSyntaxProcessor(IMemberService memberService, IComponentInfoService componentInfoService, IGlobalContainerHelper globalContainerHelper,
            IDesignerIndexService designerIndexService, ITypeResolutionService typeResolutionService,
            IComponentDictionaryService componentDictionaryService, IUIThreadInvoker uiThreadInvoker)
            : base(memberService)
        {
            mComponentInfoService = componentInfoService;
            mGlobalContainerHelper = globalContainerHelper;
            mDesignerIndexService = designerIndexService;
            mTypeResolutionService = typeResolutionService;
            mComponentDictionaryService = componentDictionaryService;
            mUIThreadInvoker = uiThreadInvoker;
        }

        /// <summary>
        /// Read at the end of processing: true schedules a save of the globals designer, false only
        /// marks it dirty. As the processor is a singleton, the value persists across calls until
        /// it is changed.
        /// </summary>
        public bool ShouldSave { get; set; }

        /// <summary>
        /// Implementations should process the given syntax and return the starting point of a chain of connection blocks
        /// corresponding to the specified syntax.
        /// </summary>
        /// <param name="syntax">The syntax that should be processed.</param>
        /// <returns>
        /// The starting point of a chain of connection blocks corresponding to the specified syntax.
        /// </returns>
        protected internal override IConnectionBlock InternalProcessSyntax(GlobalsSyntax syntax)
        {
            var newGlobalsList = syntax.Body.SyntaxParts.OfType<NewSyntax>().ToList();
            // Only NewSyntax parts count, so a body without them returns before any service is
            // touched.
            if (newGlobalsList.Count == 0)
            {
                // nothing to do
                return null;
            }

            ComponentIdentity globalCompIdentity = Session.GlobalsId;
            // Without a globals identity on the session there is no container to update.
            if (ComponentIdentity.IsNullOrEmpty(globalCompIdentity))
            {
                return null;
            }

            // Materialized once and scanned for every NewSyntax entry below.
            var globalComponents = mGlobalContainerHelper.GetGlobalComponents(globalCompIdentity).ToList();
            var globalContainer = mComponentDictionaryService.Get<IDesignComponent>(globalCompIdentity, true);
            
            // only apply changes to global containers
            if (mComponentInfoService.IsTypeInfo(globalContainer))
            {
                // Returns when IsTypeInfo reports true for the container, leaving it untouched.
                return null;
            }

            // Components created below come from this host, so they are added to the global
            // container's design surface.
            var designerHost = globalContainer.Site.GetService<IDesignerHost>(true);

            foreach (var newGlobal in newGlobalsList)
            {
                IComponent component = null;
                foreach (IComponent c in globalComponents)
                {
                    string name;
                    if (!mComponentInfoService.TryGetName(c, out name))
                    {
                        // Components whose name cannot be read are never matched.
                        continue;
                    }

                    // The name comparison is ordinal and case-sensitive, and the first match wins.
                    if (name == newGlobal.NameIdentifier.Value)
                    {
                        component = c;
                        break;
                    }
                }

               if (component == null)
               {
                   // resolve type from the ClrFqn
                   var componentType = mTypeResolutionService.GetType(newGlobal.TypeIdentifier.Value, false);
                   if (componentType == null)
                   {
                       // Passing false makes GetType return null instead of throwing for an
                       // unknown type name. Such an entry is skipped entirely, assignments
                       // included.
                       continue;
                   }
                   // The declared name is passed as the new component's name.
                   component = designerHost.CreateComponent(componentType, newGlobal.NameIdentifier.Value);
               }

               // Process body statements that are assignments
               var bodyStatementList = newGlobal.Body.SyntaxParts.OfType<AssignmentSyntax>();
               foreach (AssignmentSyntax bodyStatement in bodyStatementList)
               {
                   // Id assignment is a special case that does not need to be processed as the component
                   // is already created and the identifier is already accounted for and navigated to directly
                   if (bodyStatement.Left is IdentifierSyntax leftId && leftId.Value == "Id")
                   {
                       continue;
                   }
                   // Assignments run against both found and newly created components, so
                   // processing the same globals again reapplies every property.
                   this.SyntaxProcessorHelper.ExecutePropertyAssignment(component, bodyStatement);
               }
            }

            // Converted once and captured by whichever deferred action is scheduled.
            string globalsIdString = globalCompIdentity.ToString();
            if (ShouldSave)
            {
                // ScheduleInvoke defers the work, so the save or dirty marking may run after this
                // method has already returned.
                this.mUIThreadInvoker.ScheduleInvoke(() =>
                {
                    mDesignerIndexService.SaveDesigner(globalsIdString);
                });
            }
            else
            {
                this.mUIThreadInvoker.ScheduleInvoke(() =>
                {
                    mDesignerIndexService.SetDesignerDirty(globalsIdString);
                });
            }

            return null;
        }
    }
}
