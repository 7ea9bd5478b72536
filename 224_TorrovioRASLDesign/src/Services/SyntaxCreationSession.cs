/*
 * Runs one pass that turns a design automation document into an AutomationSyntax tree.
 * CreateSyntax loads the block syntax creators once and clears the per-block syntax map. It then
 * writes include statements for the automation's dependencies and asks the matching creator to
 * emit each top-level block. Free-floating comments are emitted last. Creators register their
 * output through AddSyntax and read one another's through GetSyntax or GetSyntaxList, so a block's
 * syntax becomes visible only after its creator has run. To-do declarations and the goto label
 * counter are held here alongside the per-pass state.
 */
namespace Torrovio.RASL.Design.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Services;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.RASL.Design.BlockSyntaxCreators;
    using Torrovio.Shared;
    using Torrovio.Studio.Shared.Extensions;
    using Torrovio.RASL.Syntax;

    using global::RaltaRix;
    using global::RaltaRix.Automation;
    using global::RaltaRix.Automation.Design;
    using global::RaltaRix.Automation.Design.ConnectionBlocks;
    using global::RaltaRix.Design;

    [Service(typeof(ISyntaxCreationSession), ServiceType.Singleton, SupportedContainers.Project)]
    public class SyntaxCreationSession : ISyntaxCreationSession
    {
        private readonly IServiceDiscovery mServiceDiscovery;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IDIProvider mDIProvider;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly Torrovio.RaltaRix.Design.IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        /// <summary>
        /// Filled on the first CreateSyntax and reused afterwards; GetSyntaxCreator iterates it, so
        /// it needs CreateSyntax to have run first.
        /// </summary>
        private IEnumerable<IBlockSyntaxCreator> mSyntaxCreators;
        private IBlockSyntaxHelper mBlockSyntaxHelper;
        /// <summary>
        /// Maps each block to the syntax registered for it, in registration order, and is cleared
        /// at the start of every pass.
        /// </summary>
        private readonly Dictionary<IConnectionBlock, List<Syntax>> mSyntaxFromBlock;
        private readonly List<ToDoSyntax> mCreatedToDoDeclarations;

        /// <summary>
        /// Counter behind generated goto labels; it only ever increases and no shown method resets
        /// it.
        /// </summary>
        private int mGoToPoints;
        private const string GOTOLABEL_PREFIX = "POINT";

        public SyntaxCreationSession(
            IServiceDiscovery serviceDiscovery,
            IComponentInfoService componentInfoService,
            IDIProvider diProvider,
            IGlobalContainerHelper globalContainerHelper,
            Torrovio.RaltaRix.Design.IStudioScopedAutomationHelper studioScopedAutomationHelper)
        {
            this.mServiceDiscovery = serviceDiscovery;
            this.mComponentInfoService = componentInfoService;
            this.mDIProvider = diProvider;
            this.mGlobalContainerHelper = globalContainerHelper;
            this.mStudioScopedAutomationHelper = studioScopedAutomationHelper;

            this.mSyntaxFromBlock = new Dictionary<IConnectionBlock, List<Syntax>>();
            this.mCreatedToDoDeclarations = new List<ToDoSyntax>();
        }

        public AutomationSyntax AutomationSyntax { get; private set; }

        public ComponentIdentity AutomationId { get; private set; }

        public IDesignAutomationDocument Document { get; private set; }

        public IConnectionBlock LastBlockProcessed { get; set; }

        public AutomationSyntax CreateSyntax(IDesignAutomationDocument document)
        {
            this.Document = document ?? throw new ArgumentNullException(nameof(document));

            if (this.mSyntaxCreators == null)
            {
                // Passing extra DI into IBlockSyntaxCreatorInitialize.Initialize has awful knock-offs on - 
                // an unwinding chain of binding changes and updates.
                // So I have used a very limited target here to mitigate the knock-offs.
                this.mBlockSyntaxHelper = this.mDIProvider.GetInstance<IBlockSyntaxHelper>();
                // The helper is initialized with this session before the creators are, so each
                // creator receives a ready helper.
                this.mBlockSyntaxHelper.Initialize(this);

                // Creators are discovered under this assembly's name. The cast that follows throws
                // for any creator that does not implement IBlockSyntaxCreatorInitialize.
                this.mSyntaxCreators = this.mServiceDiscovery.GetServices<IBlockSyntaxCreator>(
                    this.GetType().Assembly.GetName().Name,
                    true).ToList();

                this.mSyntaxCreators.ForEach(
                    c => ((IBlockSyntaxCreatorInitialize)c).Initialize(this, this.mBlockSyntaxHelper));
            }

            this.mSyntaxFromBlock.Clear();
            this.AutomationSyntax = new AutomationSyntax();
            this.AutomationId = document.Automator.UniqueId;

            // Finds the project's container id: the default global one when there is no scoped id,
            // otherwise the one derived from the scoped design. A dependency equal to it is
            // skipped below, so the project never includes itself.
            string scopedContainerId = this.mStudioScopedAutomationHelper.GetScopedContainerId(this.AutomationId.ToString());
            ComponentIdentity projectId;
            if (string.IsNullOrEmpty(scopedContainerId))
            {
                projectId = this.mGlobalContainerHelper.GetGlobalContainerId(false);
            }
            else
            {
                var design = new ComponentIdentity(scopedContainerId);
                projectId = this.mGlobalContainerHelper.GetGlobalContainerId(design);
            }

            foreach (DesignComponentDependency dependency in document.Automator.ComponentInfo.Dependencies)
            {
                if (dependency.Id == projectId)
                {
                    continue;
                }

                var include = new IncludeSyntax(this.mComponentInfoService.GetRaslName(dependency.Id));
                include.AddEndOfStatement();
                this.AutomationSyntax.SyntaxParts.Add(include);
                this.AutomationSyntax.SyntaxParts.Add(TriviaFactory.NewLine);
            }

            // Create standard syntax
            // Ensure that standard events are at the top of the list
            // and sort labels in vertical order descending (so that they appear in the same order at the bottom)
            // This is a statement of convenience, not a requirement, (and is a little slow) so feel free to comment it out
            IOrderedEnumerable<IConnectionBlock> blocksToOutput = this.Document.GetBlocks().Where(
                        b => b is EntryPointBlock || b is EventBlock || b is LabelBlock
                             || (b.Connectable is NonStandardEvent event_ && !(b.Connectable is IWaitForEvent)))
                    .OrderBy(b => b is EntryPointBlock ? 0 : (b is EventBlock ? 1 : 2))
                    .ThenBy(b => b is LabelBlock ? b.Top : 0);

            foreach (IConnectionBlock block in blocksToOutput)
            {
                // The first creator whose HandlesBlock returns true is used, so discovery order
                // decides between overlapping creators.
                IBlockSyntaxCreator syntaxCreator = this.GetSyntaxCreator(block);
                if (syntaxCreator == null)
                {
                    throw new ApplicationException("No syntax creator found for block type " + block.GetType().FullName);
                }

                syntaxCreator.CreateBlockSyntax(block, null, this.AutomationSyntax);
                this.AutomationSyntax.SyntaxParts.Add(TriviaFactory.NewLine);
            }

            // Create free-floating comments
            IEnumerable<ICommentBlock> freeFloatingCommentBlocks = this.Document.GetCommentBlocks().Where(b => b.AnchoredPartId < 0);
            foreach (ICommentBlock block in freeFloatingCommentBlocks)
            {
                this.mBlockSyntaxHelper.CreateFreeFloatingCommentBlockSyntax(block, this.AutomationSyntax);
            }

            return this.AutomationSyntax;
        }

        public IBlockSyntaxCreator GetSyntaxCreator(IConnectionBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            foreach (IBlockSyntaxCreator creator in this.mSyntaxCreators)
            {
                if (creator.HandlesBlock(block))
                {
                    return creator;
                }
            }

            return null;
        }

        /// <summary>
        /// Appends syntax to the block's list, ignoring a syntax already present. The first one
        /// registered is the one GetSyntax returns.
        /// </summary>
        public void AddSyntax(IConnectionBlock block, Syntax syntax)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            if (syntax == null)
            {
                throw new ArgumentNullException(nameof(syntax));
            }

            if (this.mSyntaxFromBlock.TryGetValue(block, out List<Syntax> blockSyntaxList))
            {
                if (blockSyntaxList.Contains(syntax))
                {
                    return;
                }

                blockSyntaxList.Add(syntax);
            }
            else
            {
                this.mSyntaxFromBlock.Add(block, [syntax]);
            }
        }

        /// <summary>
        /// Returns null for an unregistered block, whereas GetSyntaxList throws by default.
        /// </summary>
        public Syntax GetSyntax(IConnectionBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            if (!this.mSyntaxFromBlock.TryGetValue(block, out List<Syntax> blockSyntaxList))
            {
                return null;
            }

            return blockSyntaxList.First();
        }

        public IEnumerable<Syntax> GetSyntaxList(IConnectionBlock block, bool throwIfNotFound = true)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            if (!this.mSyntaxFromBlock.TryGetValue(block, out List<Syntax> blockSyntaxList))
            {
                if (throwIfNotFound)
                {
                    throw new ApplicationException("No syntax found for block");
                }

                return null;
            }

            // The stored list itself is returned, so later AddSyntax calls for the block show up
            // through it.
            return blockSyntaxList;
        }

        public IEnumerable<ToDoSyntax> GetCreatedToDoDeclarations()
        {
            return this.mCreatedToDoDeclarations;
        }

        /// <summary>
        /// Records the declaration and inserts it into the current AutomationSyntax, which is null
        /// until CreateSyntax has run.
        /// </summary>
        public void AddToDoDeclaration(ToDoSyntax syntax)
        {
            if (syntax == null)
            {
                throw new ArgumentNullException(nameof(syntax));
            }

            this.mCreatedToDoDeclarations.Add(syntax);
            // Needs to be after automation loaded / point
            this.AutomationSyntax.Add(syntax, 1, true);
        }

        /// <summary>
        /// Successive calls give "POINT1", "POINT2" and so on, continuing across passes.
        /// </summary>
        public string GetGoToLabelLabel()
        {
            return $"{GOTOLABEL_PREFIX}{++this.mGoToPoints}";
        }
    }
}
