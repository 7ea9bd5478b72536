using RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;

namespace Torrovio.RASL.Design.Services
{
    /// <summary>
    /// Nothing in this class clears the block, syntax or label maps, so one instance serves one
    /// Initialize and Create pair.
    /// </summary>
    [Service(typeof(IAutomationCreationSession), ServiceType.Component, SupportedContainers.App | SupportedContainers.Master)]
    public class AutomationCreationSession : IAutomationCreationSession, IAutomationCreationSessionInitialize
    {
        #region Initialization
        /// <summary>
        /// The four cached helper services are initialized with this session in Initialize before
        /// they are passed to every processor, so they can already query it.
        /// </summary>
        private IFittingHelperService mCachedFittingHelperService;
        private IBlockLinkHelperService mCachedBlockLinkHelperService;
        private IBlueDotService mCachedBlueDotService;
        private ISyntaxIdentifierResolutionService mCachedSyntaxIdentifierResolutionService;
        /// <summary>
        /// Blocks in creation order. The last entry is what LastBlock reports, so SetLastBlock and
        /// the Remove/AddBlock pair in ResumeCreating reorder it deliberately.
        /// </summary>
        private readonly List<IConnectionBlock> mCreatedBlocks;
        /// <summary>
        /// Per-block override of the execution out port. A missing or null entry means the block's
        /// default port.
        /// </summary>
        private readonly Dictionary<IConnectionBlock, IConnectionPort> mExecutionPortFromBlock;
        /// <summary>
        /// Together with mBlockFromSyntax this forms a two-way map. Both sides keep the first
        /// mapping added, except AddToBlock, which rewrites them when one block is merged into
        /// another.
        /// </summary>
        private readonly Dictionary<IConnectionBlock, Syntax.Syntax> mSyntaxFromBlock;
        private readonly Dictionary<Syntax.Syntax, IConnectionBlock> mBlockFromSyntax;
        /// <summary>
        /// Maps each label to the first block added after RegisterGotoLabel named it.
        /// </summary>
        private readonly Dictionary<string, IConnectionBlock> mBlockFromGotoLabel;
        /// <summary>
        /// One-shot store: GetCommentBlockFromSyntax removes the entry it returns.
        /// </summary>
        private readonly Dictionary<CommentBlockSyntax, ICommentBlock> mCommentBlockFromSyntax;
        private readonly IServiceDiscovery mServiceDiscovery;
        private readonly IMessageService mMessageService;
        private readonly ILogger mLogger;
        private readonly IDIProvider mDIProvider;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IAutomationCreationSessionQueue mAutomationCreationSessionQueue;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly IBlockArranger mBlockArranger;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        private readonly IAlternativeAutomationRegistry mAlternativeAutomationRegistry;
        private IGlobalsSyntaxProcessor mGlobalsSyntaxProcessor;
        private ILocalsSyntaxProcessor mLocalsSyntaxProcessor;
        private IEnumerable<ISyntaxProcessor> mSyntaxProcessors;
        /// <summary>
        /// Filled together with mDescriptionFromToDoIdentifier by RegisterToDoMethod, so the
        /// description lookup in GetToDoMethodBlock always finds its key.
        /// </summary>
        private readonly Dictionary<string, DynamicMethodInfo> mMethodFromToDoIdentifier;
        private readonly Dictionary<string, string> mDescriptionFromToDoIdentifier;
        /// <summary>
        /// Label waiting to be bound by the next AddBlock; null when none is pending.
        /// </summary>
        private string mActiveGotoLabel;
        /// <summary>
        /// Comment blocks collected by processors, kept until ClearAnchoredCommentBlocks.
        /// </summary>
        private readonly List<ICommentBlock> mAnchoredCommentBlocks;
        /// <summary>
        /// First-in-first-out queue per target identifier. An identifier's queue is removed as soon
        /// as it empties.
        /// </summary>
        private readonly Dictionary<string, Queue<UseKeySyntax>> mPendingUseKeys;

        /// <summary>
        /// Only stores dependencies and creates empty collections. The session cannot build
        /// anything until Initialize supplies the syntax tree and the designer.
        /// </summary>
        public AutomationCreationSession(IServiceDiscovery serviceDiscovery, IMessageService messageService, ILogger logger, IDIProvider diProvider,
            IFittingHelperService fittingHelperService, IBlockLinkHelperService blockLinkHelperService, IBlueDotService blueDotService,
            ISyntaxIdentifierResolutionService syntaxIdentifierResolutionService,
            IComponentDictionaryService componentDictionaryService, IGlobalContainerHelper globalContainerHelper,
            IDesignerIndexService designerIndexService, IAutomationCreationSessionQueue automationCreationSessionQueue,
            IComponentInfoService componentInfoService, ITypeResolutionService typeResolutionService, IBlockArranger blockArranger,
            IStudioScopedAutomationHelper studioScopedAutomationHelper, IAlternativeAutomationRegistry alternativeAutomationRegistry)
        {
            this.mCachedFittingHelperService = fittingHelperService;
            this.mCachedBlockLinkHelperService = blockLinkHelperService;
            this.mCachedBlueDotService = blueDotService;
            this.mCachedSyntaxIdentifierResolutionService = syntaxIdentifierResolutionService;
            this.mCreatedBlocks = new List<IConnectionBlock>();
            this.mExecutionPortFromBlock = new Dictionary<IConnectionBlock, IConnectionPort>();
            this.mSyntaxFromBlock = new Dictionary<IConnectionBlock, Syntax.Syntax>();
            this.mBlockFromSyntax = new Dictionary<Syntax.Syntax, IConnectionBlock>();
            this.mBlockFromGotoLabel = new Dictionary<string, IConnectionBlock>();
            this.mCommentBlockFromSyntax = new Dictionary<CommentBlockSyntax, ICommentBlock>();
            this.mServiceDiscovery = serviceDiscovery;
            this.mMessageService = messageService;
            this.mLogger = logger;
            this.mDIProvider = diProvider;
            this.mGlobalContainerHelper = globalContainerHelper;
            this.mComponentDictionaryService = componentDictionaryService;
            this.mDesignerIndexService = designerIndexService;
            this.mAutomationCreationSessionQueue = automationCreationSessionQueue;
            this.mComponentInfoService = componentInfoService;
            this.mTypeResolutionService = typeResolutionService;
            this.mBlockArranger = blockArranger;
            this.mStudioScopedAutomationHelper = studioScopedAutomationHelper;
            this.mAlternativeAutomationRegistry = alternativeAutomationRegistry;
            this.mMethodFromToDoIdentifier = [];
            this.mDescriptionFromToDoIdentifier = [];
            this.mAnchoredCommentBlocks = new List<ICommentBlock>();
            this.mPendingUseKeys = [];
        }

        /// <summary>
        /// Must run before Create and throws on null arguments before touching any service. The
        /// order matters: the processor helper and the three cached services are initialized with
        /// this session before the processors receive them. Exactly one globals processor and one
        /// locals processor must be discovered, or Single throws.
        /// </summary>
        public void Initialize(AutomationSyntax automationSyntax, IAutomationDesigner automationDesigner)
        {
            this.AutomationSyntax = automationSyntax ?? throw new ArgumentNullException(nameof(automationSyntax));
            this.Designer = automationDesigner ?? throw new ArgumentNullException(nameof(automationDesigner));

            // If this is an alternative one, need to actually retrieve the real automation ID (the alternative's base) for the sake of scoped look-ups.
            string realID = this.mAlternativeAutomationRegistry.ResolveRealId(this.Designer.AutomationId.ToString());
            // An automation with a scoped container uses that container's globals. Otherwise the
            // global container id is requested directly.
            string scopedContainerId = this.mStudioScopedAutomationHelper.GetScopedContainerId(realID);
            if (string.IsNullOrEmpty(scopedContainerId))
            {
                this.GlobalsId = this.mGlobalContainerHelper.GetGlobalContainerId(true);
            }
            else
            {
                this.GlobalsId = this.mGlobalContainerHelper.GetGlobalContainerId(new ComponentIdentity(scopedContainerId));
            }

            var helper = this.mDIProvider.GetInstance<ISyntaxProcessorHelper>();
            helper.Initialize(this);
            this.mCachedBlockLinkHelperService.Initialize(this);
            this.mCachedBlueDotService.Initialize(this);
            this.mCachedSyntaxIdentifierResolutionService.Initialize(this);
            // Processors are found by this assembly's name and materialized into a list. This
            // keeps the instances initialized here the same ones GetProcessor later searches.
            this.mSyntaxProcessors = this.mServiceDiscovery.GetServices<ISyntaxProcessor>(this.GetType().Assembly.GetName().Name, true).ToList();
            this.mSyntaxProcessors.ForEach((p) => (p as ISyntaxProcessorInitialize).Initialize(this, helper, this.mCachedFittingHelperService, this.mCachedBlockLinkHelperService,
                this.mCachedBlueDotService, this.mCachedSyntaxIdentifierResolutionService), false);
            this.mGlobalsSyntaxProcessor = this.mSyntaxProcessors.OfType<IGlobalsSyntaxProcessor>().Single();
            this.mLocalsSyntaxProcessor = this.mSyntaxProcessors.OfType<ILocalsSyntaxProcessor>().Single();
        }
        #endregion Initialization

        #region IAutomationCreationSession methods

        /// <summary>
        /// ProcessGlobals returns false only after queuing this session because the globals
        /// container is still type info. In that case the globals designer is opened instead of
        /// building the automation. Otherwise the real automation's designer is opened if it is not
        /// already active, and the remaining parts are built.
        /// </summary>
        public void Create()
        {
            if (this.ProcessGlobals())
            {
                // If this is an alternative one, need to actually open up the real automation.
                string id = this.mAlternativeAutomationRegistry.ResolveRealId(this.Designer.AutomationId.ToString());
                // Compares against the resolved real id, so an alternative automation is built
                // into its base automation's designer.
                if (this.mDesignerIndexService.GetActiveDesigner().Id != id)
                {
                    this.mDesignerIndexService.OpenDesigner(id, true);
                }

                this.ResumeCreating();
            }
            else if (!ComponentIdentity.IsNullOrEmpty(this.GlobalsId))
            {
                // ProcessGlobals returns false only when GlobalsId is non-empty, so this branch is
                // reached exactly in the queued case.
                this.mDesignerIndexService.OpenDesigner(this.GlobalsId.ToString(), true);
            }
        }
        #endregion IAutomationCreationSession methods

        #region IAutomationCreationSessionInitialize methods
        public Syntax.AutomationSyntax AutomationSyntax { get; private set; }

        public IAutomationDesigner Designer { get; private set; }

        public ComponentIdentity GlobalsId { get; private set; }

        /// <summary>
        /// Null until a block has been added.
        /// </summary>
        public IConnectionBlock LastBlock => this.mCreatedBlocks.LastOrDefault();

        /// <summary>
        /// Most recent block whose execution is connected, skipping later unconnected ones; null if
        /// there is none.
        /// </summary>
        public IConnectionBlock LastExecutingBlock => this.mCreatedBlocks.LastOrDefault(l => l.ExecutionConnected);

        /// <summary>
        /// Walks up through Parent until an ancestor with a block is found, so a nested expression
        /// resolves to the block of its enclosing statement. Returns null once the root has been
        /// passed without a match.
        /// </summary>
        public IConnectionBlock GetBlock(Syntax.Syntax syntax)
        {
            while (syntax != null)
            {
                if (this.mBlockFromSyntax.TryGetValue(syntax, out var value))
                {
                    return value;
                }

                syntax = syntax.Parent;
            }

            return null;
        }

        /// <summary>
        /// Existing mappings are never overwritten. A block added twice keeps its first position
        /// and its first syntax, and a null syntax records the block without a reverse mapping. A
        /// pending goto label binds to this block and is then cleared, so each label targets
        /// exactly one block.
        /// </summary>
        public void AddBlock(IConnectionBlock block, Syntax.Syntax syntax)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            if (false == this.mCreatedBlocks.Contains(block))
            {
                this.mCreatedBlocks.Add(block);
            }

            if (!this.mSyntaxFromBlock.ContainsKey(block)) this.mSyntaxFromBlock.Add(block, syntax);

            if (syntax != null)
            {
                if (!this.mBlockFromSyntax.ContainsKey(syntax)) this.mBlockFromSyntax.Add(syntax, block);
            }

            if (this.mActiveGotoLabel != null)
            {
                this.mBlockFromGotoLabel.Add(this.mActiveGotoLabel, block);
                this.mActiveGotoLabel = null;
            }
        }

        /// <summary>
        /// Only drops the block from the creation order. Its syntax mappings and its designer block
        /// remain.
        /// </summary>
        public void RemoveBlock(IConnectionBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            this.mCreatedBlocks.Remove(block);
        }

        /// <summary>
        /// Merges blockToAdd into receivingBlock. Syntax that resolved to blockToAdd now resolves
        /// to receivingBlock; blockToAdd is then dropped from the order and deleted from the
        /// designer. If receivingBlock was never added, nothing happens and blockToAdd survives.
        /// </summary>
        public void AddToBlock(IConnectionBlock receivingBlock, IConnectionBlock blockToAdd) // this is being used by the BlueDotService to associate Finds with Tries
        {
            if (receivingBlock == null)
            {
                throw new ArgumentNullException(nameof(receivingBlock));
            }

            if (blockToAdd == null)
            {
                throw new ArgumentNullException(nameof(blockToAdd));
            }

            if (false == this.mSyntaxFromBlock.TryGetValue(receivingBlock, out var syntax))
            {
                return;
            }

            // Fix up the existing mapping(s)
            if (this.mSyntaxFromBlock.TryGetValue(blockToAdd, out var syntaxToAdd))
            {
                this.mBlockFromSyntax[syntaxToAdd] = receivingBlock;
                // The deleted block keeps an entry here, now pointing at the receiving block's
                // syntax.
                this.mSyntaxFromBlock[blockToAdd] = syntax;
            }

            // Remove unused block
            this.mCreatedBlocks.Remove(blockToAdd);
            this.Designer.DeleteBlock(blockToAdd.PartID);
        }

        /// <summary>
        /// Passing a null port leaves a null entry, which GetBlockExecutionOutPort treats the same
        /// as no entry.
        /// </summary>
        public void SetBlockExecutionOutPort(IConnectionBlock block, IConnectionPort port)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            if (port == null)
            {
                this.mExecutionPortFromBlock.Remove(block);
            }

            this.mExecutionPortFromBlock[block] = port;
        }

        /// <summary>
        /// Returns the override when one is set and non-null; otherwise falls back to the block's
        /// DefaultExecutionOutPort.
        /// </summary>
        public IConnectionPort GetBlockExecutionOutPort(IConnectionBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            if (this.mExecutionPortFromBlock.TryGetValue(block, out var value) && (value != null))
            {
                return value;
            }

            return block.DefaultExecutionOutPort;
        }

        /// <summary>
        /// Only syntaxes that have a block appear. The dictionary's live key collection is
        /// returned, so it grows as blocks are added.
        /// </summary>
        public IEnumerable<Syntax.Syntax> GetSyntaxList()
        {
            return this.mBlockFromSyntax.Keys;
        }

        /// <summary>
        /// Returns the live list itself, in creation order.
        /// </summary>
        public IEnumerable<IConnectionBlock> GetBlocks()
        {
            return this.mCreatedBlocks;
        }

        /// <summary>
        /// Moves an existing block to the end, or appends one never added, making it LastBlock
        /// without touching the syntax maps. A null block is ignored.
        /// </summary>
        public void SetLastBlock(IConnectionBlock block)
        {
            if (block == null)
            {
                return;
            }

            this.mCreatedBlocks.Remove(block);
            this.mCreatedBlocks.Add(block);
        }

        /// <summary>
        /// The first processor in discovery order whose HandlesSyntax accepts the syntax wins.
        /// Returns null when none accepts it.
        /// </summary>
        public ISyntaxProcessor GetProcessor(Syntax.Syntax syntax)
        {
            if (syntax == null) { throw new ArgumentNullException(nameof(syntax)); }

            foreach (var syntaxProcessor in this.mSyntaxProcessors)
            {
                if (syntaxProcessor.HandlesSyntax(syntax))
                {
                    return syntaxProcessor;
                }
            }

            return null;
        }

        /// <summary>
        /// The label is only recorded here; the next AddBlock binds it.
        /// </summary>
        public void RegisterGotoLabel(string label)
        {
            if (string.IsNullOrEmpty(label)) { throw new ArgumentNullException(nameof(label)); }

            // We are guaranteed by the RASL Parser that any label must be unique.
            // However, if this automation syntax tree has been teamed together 
            // with another syntax tree which includes that label... whose fault is that?
            if (this.mBlockFromGotoLabel.ContainsKey(label))
            {
                // A second registration of the same label throws before the pending label changes.
                throw new ApplicationException("Label already registered");
            }

            this.mActiveGotoLabel = label;
        }

        /// <summary>
        /// Null when the label is unknown or its block has not been added yet.
        /// </summary>
        public IConnectionBlock GetGotoLabelBlock(string label)
        {
            if (string.IsNullOrEmpty(label)) { throw new ArgumentNullException(nameof(label)); }

            this.mBlockFromGotoLabel.TryGetValue(label, out var block);
            return block;
        }

        // Register methods generated by ToDoSyntax so ToDoMethodBlock can be generated later for arbitrary identifiers.
        public void RegisterToDoMethod(ToDoSyntax syntax)
        {
            if (syntax == null)
            {
                throw new ArgumentNullException(nameof(syntax));
            }

            // Identifiers must be unique; a duplicate throws before anything is stored.
            if (this.mMethodFromToDoIdentifier.ContainsKey(syntax.Identifier.Value))
            {
                throw new ApplicationException($"ToDo method with name '{syntax.Identifier.Value}' already registered.");
            }

            // Convert parameters into dynamic parameters
            var dynamicParameterInfos = new DynamicParameterInfo[syntax.ParameterList.Parameters.Count()];
            // Each parameter keeps its position and has its type resolved by name. For example, an
            // out modifier gives nullable false and ref true, while no modifier gives nullable
            // true and ref false. Any other modifier gives false for both.
            for (var index = 0; index < syntax.ParameterList.Parameters.Count(); index++)
            {
                var parameter = syntax.ParameterList.Parameters.ElementAt(index);
                var type = this.mTypeResolutionService.GetType(parameter.ParameterTypeName.Value);
                var nullable = parameter.ModifierKeyword == null; // '?' can only be applied to type names in the current ws
                var ref_param = (parameter.ModifierKeyword?.Keyword) == Keyword.Out;
                dynamicParameterInfos[index] = new DynamicParameterInfo(parameter.ParameterName.Value, type, nullable, ref_param, index);
            }

            var method = new DynamicMethodInfo(syntax.Identifier.Value, dynamicParameterInfos, typeof(void));
            method.BlockTypeName = "RaltaRix.Automation.Design.ConnectionBlocks.ToDoMethodBlock";

            // Find optional description assignment
            var assignment = syntax.Initializer.Assignments.FirstOrDefault(a => (a.Left is Syntax.IdentifierSyntax identifier) && (identifier.Value == "Description"));
            var description = (assignment?.Right as LiteralSyntax)?.Value as string;

            this.mMethodFromToDoIdentifier.Add(syntax.Identifier.Value, method);
            this.mDescriptionFromToDoIdentifier.Add(syntax.Identifier.Value, description);
        }

        /// <summary>
        /// A blank identifier throws, and an unregistered one returns null. Otherwise each call
        /// asks the designer to create a block from the stored method and description.
        /// </summary>
        public IConnectionBlock GetToDoMethodBlock(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            if (!this.mMethodFromToDoIdentifier.TryGetValue(identifier, out var method))
            {
                return null;
            }

            return this.Designer.CreateToDoMethodBlock(
                identifier,
                this.mDescriptionFromToDoIdentifier[identifier],
                method);
        }

        /// <summary>
        /// A later registration for the same syntax replaces the earlier block.
        /// </summary>
        public void RegisterCommentBlockSyntax(CommentBlockSyntax syntax, ICommentBlock block)
        {
            if (syntax == null) { throw new ArgumentNullException(nameof(syntax)); }
            if (block == null) { throw new ArgumentNullException(nameof(block)); }

            this.mCommentBlockFromSyntax[syntax] = block;
        }

        /// <summary>
        /// Reading removes the entry, so a second call for the same syntax returns null.
        /// </summary>
        public ICommentBlock GetCommentBlockFromSyntax(CommentBlockSyntax syntax)
        {
            if (syntax == null) { throw new ArgumentNullException(nameof(syntax)); }

            this.mCommentBlockFromSyntax.TryGetValue(syntax, out var block);
            this.mCommentBlockFromSyntax.Remove(syntax);
            return block;
        }

        public IEnumerable<ICommentBlock> GetAnchoredCommentBlocks()
        {
            return this.mAnchoredCommentBlocks;
        }

        public void QueueAnchoredCommentBlock(ICommentBlock commentBlock)
        {
            if (commentBlock == null) { throw new ArgumentNullException(nameof(commentBlock)); }

            this.mAnchoredCommentBlocks.Add(commentBlock);
        }

        public void ClearAnchoredCommentBlocks()
        {
            this.mAnchoredCommentBlocks.Clear();
        }

        /// <summary>
        /// Keys are consumed in the order registered. For example, two keys registered for one
        /// identifier come back first-registered first.
        /// </summary>
        public void RegisterPendingUseKey(string targetIdentifier, UseKeySyntax syntax)
        {
            if (string.IsNullOrWhiteSpace(targetIdentifier)) { throw new ArgumentNullException(nameof(targetIdentifier)); }
            if (syntax == null) { throw new ArgumentNullException(nameof(syntax)); }

            if (!this.mPendingUseKeys.TryGetValue(targetIdentifier, out var queue))
            {
                queue = [];
                this.mPendingUseKeys[targetIdentifier] = queue;
            }

            queue.Enqueue(syntax);
        }

        /// <summary>
        /// After two registrations for one identifier, the first call returns the first syntax. The
        /// second call returns the second syntax and removes the queue, and a third call returns
        /// false with null. A blank identifier always fails.
        /// </summary>
        public bool TryConsumePendingUseKey(string identifier, out UseKeySyntax syntax)
        {
            if (!string.IsNullOrWhiteSpace(identifier) &&
                this.mPendingUseKeys.TryGetValue(identifier, out var queue) &&
                queue.Count > 0)
            {
                syntax = queue.Dequeue();

                if (queue.Count == 0)
                {
                    this.mPendingUseKeys.Remove(identifier);
                }

                return true;
            }

            syntax = null;
            return false;
        }

        /// <summary>
        /// Same test as TryConsumePendingUseKey, but nothing is dequeued.
        /// </summary>
        public bool HasPendingUseKey(string identifier)
        {
            return !string.IsNullOrWhiteSpace(identifier) &&
                this.mPendingUseKeys.TryGetValue(identifier, out var queue) &&
                queue.Count > 0;
        }

        /// <summary>
        /// Plain storage for processors; this class neither reads nor writes it.
        /// </summary>
        public IConnectionBlock LastUseKeyBlock { get; set; }

        #endregion IAutomationCreationSessionInitialize methods

        #region Helper methods
        /// <summary>
        /// Returns true when there is no globals container, or after the globals syntax has been
        /// processed, with no block created and no save. Returns false only after queuing the
        /// session, because the container is still component info rather than the component itself.
        /// More than one GlobalsSyntax part makes SingleOrDefault throw.
        /// </summary>
        private bool ProcessGlobals()
        {
            if (ComponentIdentity.IsNullOrEmpty(this.GlobalsId))
            {
                return true;
            }

            // The process of adding the globals to the GlobalsSyntaxProcessor is quite a bit different to any other syntax processing
            if (this.AutomationSyntax.SyntaxParts.SingleOrDefault(s => s is GlobalsSyntax) is GlobalsSyntax globalsSyntax)
            {
                var globalContainer = this.mComponentDictionaryService.Get<IDesignComponent>(this.GlobalsId, true);
                if (this.mComponentInfoService.IsTypeInfo(globalContainer)) // Component info isn't the actual component, so queue the session for later
                {
                    this.mAutomationCreationSessionQueue.QueueSession(this);
                    return false;
                }

                // Globals are handled a little differently... no block is created and no need to Save the automation
                this.mGlobalsSyntaxProcessor.ShouldSave = false;
                _ = this.mGlobalsSyntaxProcessor.ProcessSyntax(globalsSyntax);
            }

            return true;
        }

        private void ResumeCreating()
        {
            // Locals are processed before any function, outside the try, so a failure here skips
            // the arrangement and completion below. More than one LocalsSyntax part throws.
            if (this.AutomationSyntax.SyntaxParts.SingleOrDefault(s => s is LocalsSyntax) is LocalsSyntax localsSyntax)
            {
                _ = this.mLocalsSyntaxProcessor.ProcessSyntax(localsSyntax);
            }

            try
            {
                var functions = this.AutomationSyntax.SyntaxParts.Where(s => (s is FunctionSyntax)).Cast<FunctionSyntax>();

                // Blocks are dictionary keys, so each function must yield a distinct non-null
                // block; otherwise Add throws and the catch below reports it.
                var functionBlocks = new Dictionary<IConnectionBlock, FunctionSyntax>();

                // Create blocks for any non-ToDo functions.
                foreach (var functionSyntax in functions)
                {
                    var processor = this.GetProcessor(functionSyntax);
                    var block = processor.ProcessSyntax(functionSyntax);

                    functionBlocks.Add(block, functionSyntax);
                }

                // Get the ToDo syntax elements.
                var toDoStatements = this.AutomationSyntax.SyntaxParts
                    .Where(s => (s is ToDoSyntax))
                    .Cast<ToDoSyntax>();

                var todoProcessor = this.mSyntaxProcessors.OfType<IToDoSyntaxProcessor>().SingleOrDefault();

                // Create methods for any ToDo statements. This should register ToDoMethodBlocks in 
                // the block registry that can be configured later with handlers.
                foreach (var todoSyntax in toDoStatements)
                {
                    todoProcessor?.ProcessSyntax(todoSyntax);
                }

                // Now resume processing on function block (c.f. Statements that are dependent todo methods)
                foreach (var entry in functionBlocks)
                {
                    // Removing then re-adding moves the function's block to the end, so it is
                    // LastBlock while its processor resumes. Its existing syntax mapping is kept.
                    this.RemoveBlock(entry.Key);
                    this.AddBlock(entry.Key, entry.Value);

                    var processor = this.GetProcessor(entry.Value);
                    processor.ResumeProcessing(entry.Key, entry.Value);
                }
            }
            catch (Exception ex)
            {
                this.mLogger.LogError<AutomationCreationSession>(StudioLoggerConsts.AI_RASL, ex, "Error parsing RASL.");

                var autopilotController = this.mDIProvider.GetInstance<IAutopilotController>();
                if (autopilotController != null && autopilotController.IsAutopilotActive)
                {
                    // Alert autopilot pane of error
                    _ = ((IAutopilotUIService)autopilotController).AddResponse("A complete automation cannot be generated due to an unexpected error. Please check the log for more details.");
                }
                else
                {
                    // Show error message to the user
                    this.mMessageService.ShowError("Unexpected error parsing generated automation.");
                }

            }
            finally
            {
                // Do the best arrangement as we can.
                this.mBlockArranger.ArrangeBlocks(this.Designer);
                // Runs in finally, so even a partly built automation is arranged and its
                // deserialization completed with this session.
                this.HideLinksForCollapsedBlocks();

                // Complete the deserialization of the automation.
                (this.Designer.Automator as IPostDeserialization).OnDeserializationComplete(this);
            }
        }

        /// <summary>
        /// For every collapsed custom block, hides the links of each body fitting, so links inside
        /// a collapsed body stay hidden after arrangement.
        /// </summary>
        private void HideLinksForCollapsedBlocks()
        {
            foreach (var block in this.Designer.GetBlocks())
            {
                if (block is CustomConnectionBlock customBlock && customBlock.Collapsed)
                {
                    foreach (FittingBlock fittingBlock in customBlock.BodyFittings)
                    {
                        fittingBlock.HideLinks();
                    }
                }
            }
        }
        #endregion Helper methods
    }
}
