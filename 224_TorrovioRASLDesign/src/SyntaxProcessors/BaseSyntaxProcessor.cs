using RaltaRix.Automation.Design;
using RaltaRix.Reflection;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using System;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    /// <summary>
    /// Base class for all things that process Syntax.
    /// </summary>
    public abstract class BaseSyntaxProcessor<T> : ISyntaxProcessor, ISyntaxProcessorInitialize
        where T : Syntax.Syntax {
        #region Constructors

        /// <summary>
        /// Initialize must run before any processing, because every helper except MemberService is
        /// set only there.
        /// </summary>
        protected BaseSyntaxProcessor(IMemberService memberService) {
            this.MemberService = memberService;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the member service used to resolve members.
        /// </summary>
        protected IMemberService MemberService { get; }

        /// <summary>
        /// Gets a helper that encapsulates much of the RaslWeb -> RaltaRix conversion logic.
        /// </summary>
        protected ISyntaxProcessorHelper SyntaxProcessorHelper { get; private set; }

        /// <summary>
        /// Gets the <see cref="IAutomationCreationSession"/> for the <see cref="ISyntaxProcessor"/>.
        /// </summary>
        protected IAutomationCreationSession Session { get; private set; }

        /// <summary>
        /// Gets the fitting helper for the <see cref="ISyntaxProcessor"/>.
        /// </summary>
        protected IFittingHelperService FittingHelperService { get; private set; }

        /// <summary>
        /// Gets the block link helper for the <see cref="ISyntaxProcessor"/>.
        /// </summary>
        protected IBlockLinkHelperService BlockLinkHelperService { get; private set; }

        /// <summary>
        /// Gets the block dot service for the <see cref="ISyntaxProcessor"/>.
        /// </summary>
        protected IBlueDotService BlueDotService { get; private set; }

        /// <summary>
        /// Gets the syntax identifier resolution service for the <see cref="ISyntaxProcessor"/>
        /// </summary>
        protected ISyntaxIdentifierResolutionService SyntaxIdentifierResolutionService { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the processor.
        /// </summary>
        /// <param name="session">The automation creation session that this processor is a part of.</param>
        /// <param name="syntaxProcessorHelper">The syntax process helper to assist with syntax processing.</param>
        /// <param name="fittingHelperService">The fitting helper service to associate with the session.</param>
        /// <param name="blockLinkHelperService">The block link helper service to associate with the session.</param>
        /// <param name="blueDotService">The block dot service to associate with the session.</param>
        public void Initialize(
            IAutomationCreationSession session,
            ISyntaxProcessorHelper syntaxProcessorHelper,
            IFittingHelperService fittingHelperService,
            IBlockLinkHelperService blockLinkHelperService,
            IBlueDotService blueDotService,
            ISyntaxIdentifierResolutionService syntaxIdentifierResolutionService) {
            // All six services are required. Any null throws before the processor can be used.
            this.Session = session ?? throw new ArgumentNullException(nameof(session));
            this.SyntaxProcessorHelper = syntaxProcessorHelper ?? throw new ArgumentNullException(nameof(syntaxProcessorHelper));
            this.FittingHelperService = fittingHelperService ?? throw new ArgumentNullException(nameof(fittingHelperService));
            this.BlockLinkHelperService = blockLinkHelperService ?? throw new ArgumentNullException(nameof(blockLinkHelperService));
            this.BlueDotService = blueDotService ?? throw new ArgumentNullException(nameof(blueDotService));
            this.SyntaxIdentifierResolutionService = syntaxIdentifierResolutionService ?? throw new ArgumentNullException(nameof(syntaxIdentifierResolutionService));
        }

        /// <summary>
        /// Gets whether or not this processor handles this kind of syntax.
        /// </summary>
        /// <param name="syntax">The syntax to check.</param>
        /// <returns>True is this processor can handle this kind of syntax.</returns>
        public virtual bool HandlesSyntax(Syntax.Syntax syntax) {
            // The match is by runtime type, so subclasses of T are also handled.
            if (syntax == null) {
                throw new ArgumentNullException(nameof(syntax));
            }

            return syntax is T;
        }

        /// <summary>
        /// Handles processing a syntax.
        /// </summary>
        /// <param name="syntax">The syntax to process.</param>		
        public IConnectionBlock ProcessSyntax(Syntax.Syntax syntax) {
            // Callers must check HandlesSyntax first. Any other syntax fails this cast with
            // InvalidCastException.
            IConnectionBlock block = this.InternalProcessSyntax((T)syntax);

            if (block != null) {
                // Registered before comments are processed, so comment and parameter-comment
                // processing can find this block for the syntax.
                this.Session.AddBlock(block, syntax);

                // Comments written beside a call argument belong to that argument's block.
                if (syntax.Parent is ParameterListSyntax parameterListSyntax) {
                    foreach (CommentBlockSyntax commentBlockSyntax in parameterListSyntax.GetCommentsForParameter(syntax)) {
                        this.SyntaxProcessorHelper.ProcessChildSyntax(commentBlockSyntax);
                    }
                }

                this.SyntaxProcessorHelper.ProcessComments(block.PartID);
            }

            return block;
        }

        /// <summary>
        /// Resumes processing for an already-created IConnectionBlock (i.e. creates fittings and links for a block
        /// that was been fully deserialized, but that block alone is insufficient).
        /// </summary>
        /// <param name="block">The IConnectionBlock to resume processing on.</param>
        /// <param name="functionSyntax">The syntax that originally created that block (or a functionally equivalent syntax).</param>
        public void ResumeProcessing(IConnectionBlock block, FunctionSyntax functionSyntax) {
            // The existing block is registered under the function syntax so the body's links
            // resolve to it.
            this.Session.AddBlock(block, functionSyntax);
            this.SyntaxProcessorHelper.ProcessChildSyntax(functionSyntax.Body);
        }

        /// <summary>
        /// Starts at the parent, so the syntax's own block is never returned. Returns null when no
        /// ancestor has a block.
        /// </summary>
        protected IConnectionBlock GetNearestAncestorBlock(Syntax.Syntax syntax) {
            for (Syntax.Syntax currentSyntax = syntax.Parent; currentSyntax != null; currentSyntax = currentSyntax.Parent) {
                IConnectionBlock block = this.Session.GetBlock(currentSyntax);
                if (block != null) {
                    return block;
                }
            }

            return null;
        }

        /// <summary>
        /// Handles processing a syntax in detail.
        /// </summary>
        /// <param name="syntax">The syntax to process.</param>
        protected internal abstract IConnectionBlock InternalProcessSyntax(T syntax);

        #endregion
    }
}
