/*
 * Turns a graph of connected automation blocks into syntax, starting from one block and following
 * its outgoing execution, decision and data links. For each downstream block it asks the session
 * for a syntax creator, and that creator writes the block's statements into the given body,
 * usually calling back into this helper to go further down the graph. Initialize must run first,
 * because nearly every method reads mSession and the syntax creation service shares that session.
 * When a downstream block already has syntax, the code jumps to it with a goto instead of
 * generating it again. The label for that jump is inserted once in front of the existing syntax
 * and remembered in mGotoLabelSyntaxes for the life of the instance. CreateBlockOutputSyntax is
 * the usual entry point, and several other members only pass their call on to injected services.
 */
namespace Torrovio.RASL.Design.Services;

using System;
using System.Collections.Generic;
using Torrovio.RASL.Syntax;
using Torrovio.RASL.Design;
using Torrovio.RASL.Design.BlockSyntaxCreators;
using Torrovio.RaltaRix;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using System.Linq;

[Service(typeof(IBlockSyntaxHelper), ServiceType.Transient, SupportedContainers.Design)]
public class BlockSyntaxHelper : IBlockSyntaxHelper
{
	/// <summary>
	/// Initializes the helper for the syntax creation session given
	/// </summary>
	/// <param name="session">The syntax creation session</param>
	public void Initialize(ISyntaxCreationSession session)
	{
		// The session is stored before the syntax creation service is initialized. Later methods
		// dereference mSession without a null check, so they fail if Initialize was never called.
		mSession = session ?? throw new ArgumentNullException("session");
		mSyntaxCreationService.Initialize(session);
	}

	/// <summary>
	/// Creates the decision portion of a switch statement associated with this block
	/// </summary>
	/// <param name="block">The Automation block</param>
	/// <param name="bodySyntax">The syntax body to put the statements into</param>
	public void CreateDecisionSyntax(IConnectionBlock block, BodySyntax bodySyntax)
	{
		if (block == null) throw new ArgumentNullException("block");
		if (bodySyntax == null) throw new ArgumentNullException("bodySyntax");

		// Only standard blocks expose header and body fittings. Any other block, and any wait
		// block, produces no decision syntax at all.
		var standardBlock = block as IStandardConnectionBlock;
		if (standardBlock == null)
			return;

		if (block is IWaitBlock)
			return;
		
		//---If there's an outport with multiple fittings that has decision links on it, build a 
		//   decision statement (i.e. switch case) for that block

		foreach(var fitting in standardBlock.GetBodyFittings())
		{
			// A body fitting gets a switch only if its out port is an execution port and at least
			// one of its decision ports has an outgoing link. Any other fitting is skipped.
			if (fitting.OutPort == null) continue;
			if (fitting.OutPort.PortStyle != ConnectionPortStyle.Execution ) continue;
			var portsWithOutgoingLinks = fitting.GetDecisionPorts().Where(p => p.OutgoingLinks.Any());
			if (!portsWithOutgoingLinks.Any()) continue;

			var parameterList = new ParameterListSyntax();
			// The switch argument is the syntax already resolved for the fitting's out port, so
			// the switch is over that port's value.
			var argSyntax = mSyntaxCreationService.GetPortSyntax(fitting.OutPort);
			parameterList.AddParameter(argSyntax);

			var switchSyntax = new DecisionSyntax( parameterList );
			// Every decision port becomes a case here, not only the linked ones checked above. A
			// port without links therefore yields a case with an empty body.
			foreach (var port in fitting.GetDecisionPorts())
			{
				var caseText = port.DecisionValue;
				// Boolean decision values are lowered to C#-style literals, so "True" becomes
				// true. Any other value, for example an enum member name, is used verbatim as the
				// case identifier.
				if (port.DecisionValue == "True") caseText = "true";
				if (port.DecisionValue == "False") caseText = "false";
				var caseSyntax = new CaseSyntax( new IdentifierSyntax( caseText ) );
				switchSyntax.Body.Add( caseSyntax, 2, true );
				//---Recursive step down the tree to add child syntax for this decision case
				CreateChildSyntax(port, caseSyntax.Body);
				switchSyntax.Body.AddNewLine();
			}
			bodySyntax.Add(switchSyntax);
		}

		//---Build the switch statement for the all the fittings
		var headerFittings = standardBlock.GetHeaderFittings().Where(f=>f.OutPort != null && f.OutPort != block.DefaultExecutionOutPort && f.OutPort.Connected);
		if (!headerFittings.Any())
			return;

		var switchArgumentList = new ParameterListSyntax();

		// The header switch is over an "Exit" reference on the block's resolved identifier. Each
		// case is named by a fitting's DisplayName.
		switchArgumentList.AddParameter( new InvokeReferenceSyntax( mBlockIdentifierResolutionService.GetIdentifierName(block, mSession.AutomationId), "Exit") );

		var switchStatement = new DecisionSyntax( switchArgumentList );

		foreach( var fitting in headerFittings)
		{
			var caseText = fitting.DisplayName;
			var caseSyntax = new CaseSyntax(new IdentifierSyntax( caseText ));
			switchStatement.Body.Add( caseSyntax, 2, true );

			CreateChildSyntax(fitting.OutPort, caseSyntax.Body);
			switchStatement.Body.AddNewLine();
		}

		bodySyntax.Add( switchStatement );
	}

	private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;
	private readonly ISyntaxCreationService mSyntaxCreationService;
	private readonly IFittingBlockResolutionService mFittingBlockResolutionService;
	private readonly ICommentBlockSyntaxHelper mCommentBlockSyntaxHelper;
	/// <summary>
	/// Maps a downstream block's existing syntax to the label placed before it. Several links into
	/// the same block then reuse one label instead of inserting a new label each time.
	/// </summary>
	private readonly Dictionary<Syntax, GotoLabelSyntax> mGotoLabelSyntaxes;
	private ISyntaxCreationSession mSession;

	public BlockSyntaxHelper(IBlockIdentifierResolutionService blockIdentifierResolutionService, ISyntaxCreationService syntaxCreationService, IFittingBlockResolutionService fittingBlockResolutionService, ICommentBlockSyntaxHelper commentBlockSyntaxHelper)
	{
		mBlockIdentifierResolutionService = blockIdentifierResolutionService;
		mSyntaxCreationService = syntaxCreationService;
		mFittingBlockResolutionService = fittingBlockResolutionService;
		mCommentBlockSyntaxHelper = commentBlockSyntaxHelper;
		mGotoLabelSyntaxes = new Dictionary<Syntax, GotoLabelSyntax>();
	}

	/// <summary>
	/// For the port given, creates appropriate child syntax for all outgoing links
	/// </summary>
	/// <param name="outPort">The out port to look for outgoing links on</param>
	/// <param name="bodySyntax">The body syntax where the statements will go</param>
	public void CreateChildSyntax(IConnectionPort outPort, BodySyntax bodySyntax)
	{
		if (outPort == null) throw new ArgumentNullException("outPort");
       	if (bodySyntax == null) throw new ArgumentNullException("bodySyntax");

		// Only execution and decision links are followed here. Data links are handled by the
		// pushed-data and type-proxy methods.
		var links = outPort.AutomationLinks.Where(l => l.IsExecutionLink || l.IsDecisionLink);
		if (!links.Any())
			return;

		//---Something with bodySyntax.AddNewLine() + bodySyntax.Add() causes both lines to output.
		//  For the times when there are multiple execution links, we must create a body to place
		//  these statements so they don't trigger AddNewLine() doubles (this causes blank lines
		//  when there shouldn't be).
		var isMultiple = links.Count() > 1;
		foreach (var link in links)
		{
			// Syntax that already exists for the target block was generated by an earlier path.
			// Jumping to it with a goto keeps the block from being emitted twice and stops
			// recursion on graph cycles.
			var downstreamSyntax = mSession.GetSyntax(link.ToBlock);
			if (downstreamSyntax != null)
			{
				var goToLabel = default(string);
				GotoLabelSyntax goToLabelSyntax = null;
				var hasExistingGoToLabelSyntax = mGotoLabelSyntaxes.TryGetValue(downstreamSyntax, out var existingGotoLabelSyntax);
				if (hasExistingGoToLabelSyntax)
				{
					goToLabel = existingGotoLabelSyntax.Identifier.Value;
				}
				else
				{
					// On the first jump to this target, a fresh label comes from the session and
					// is recorded. Later jumps take the label text from the stored syntax.
					goToLabel = mSession.GetGoToLabelLabel();
					goToLabelSyntax = new GotoLabelSyntax(goToLabel);
					mGotoLabelSyntaxes[downstreamSyntax] = goToLabelSyntax;
				}

				var downstreamSyntaxForLabelInsertion = (Syntax)downstreamSyntax;
				// When the target is the right side of an assignment, the label is placed before
				// the assignment's left side, so it comes before the whole statement rather than
				// in the middle of it.
				if (downstreamSyntax.Parent is AssignmentSyntax assignmentSyntax)
				{
					downstreamSyntaxForLabelInsertion = assignmentSyntax.Left;
				}

				// The label, its semicolon and a new line are inserted only when the label is new;
				// otherwise the target would get duplicate labels.
				if (goToLabelSyntax != null)
				{
					downstreamSyntax.Parent.AddBefore(downstreamSyntaxForLabelInsertion, goToLabelSyntax);
					downstreamSyntax.Parent.AddBefore(downstreamSyntaxForLabelInsertion, new SemiColonToken());
					downstreamSyntax.Parent.AddBefore(downstreamSyntaxForLabelInsertion, TriviaFactory.NewLine);
				}

				var gotoSyntax = new GotoSyntax(goToLabel);
				// The goto and its semicolon go in front of the body's closing brace, so the jump
				// is the last statement in that body.
				bodySyntax.AddBefore(bodySyntax.CloseBrace, gotoSyntax);
				bodySyntax.AddBefore(bodySyntax.CloseBrace, new SemiColonToken());

				continue;
			}

			BodySyntax insertBodySyntax = null;
			if (isMultiple)
			{
				insertBodySyntax = new BodySyntax();
				bodySyntax.Add( insertBodySyntax );
			}
			
			var bodySyntaxToUse = insertBodySyntax ?? bodySyntax;

			var creator = mSession.GetSyntaxCreator(link.ToBlock);
			// Every target reached by a link must have a creator. A missing creator throws
			// ApplicationException naming the target's connectable type.
			if (creator == null) throw new ApplicationException($"No syntax creator found for {link.ToBlock.Connectable.GetType().FullName}.");
			creator.CreateBlockSyntax( link.ToBlock, link, bodySyntaxToUse );
		}
	}

	/// <summary>
	/// For the block given, creates appropriate syntax for all outgoing pushed data links
	/// inside the body provided
	/// </summary>
	/// <param name="block">The block to look for outgoing links on</param>
	/// <param name="bodySyntax">The body syntax where the statements will go</param>
	public void CreatePushedDataSyntax(IConnectionBlock block, BodySyntax bodySyntax)
	{
		if (block == null) throw new ArgumentNullException("block");
        if (bodySyntax == null) throw new ArgumentNullException("bodySyntax");

		CreatePushedDataSyntaxInternal(block.OutgoingLinks, bodySyntax);
	}

	/// <summary>
	/// For the port given, creates appropriate syntax for all outgoing pushed data links
	/// inside the body provided
	/// </summary>
	/// <param name="port">The out port to look for outgoing links on</param>
	/// <param name="bodySyntax">The body syntax where the statements will go</param>
	public void CreatePushedDataSyntax(IConnectionPort port, BodySyntax bodySyntax)
	{
		if (port == null) throw new ArgumentNullException("port");
        if (bodySyntax == null) throw new ArgumentNullException("bodySyntax");

		CreatePushedDataSyntaxInternal(port.OutgoingLinks, bodySyntax);
	}

	/// <summary>
	/// Finds attached TypeProxySyntaxCreators and Type Proxy blocks and builds
	/// their syntax inside the BodySyntax given
	/// </summary>
	/// <param name="block">The block whose outgoing links are inspected</param>
	/// <param name="bodySyntax">The body syntax where the statements will go</param>
	public void CreateTypeProxySyntax(IConnectionBlock block, BodySyntax bodySyntax)
	{
		if (block == null) throw new ArgumentNullException("block");
		if (bodySyntax == null) throw new ArgumentNullException("bodySyntax");

		// This applies the same data-link filter as the pushed-data path but acts only on type
		// proxy creators. CreatePushedDataSyntaxInternal skips exactly those creators, so each
		// target is handled once.
		var links = block.OutgoingLinks.Where(IsLinkPushingData);
		foreach (var link in links)
		{
			var creator = mSession.GetSyntaxCreator(link.ToBlock);
			if (creator == null) throw new ApplicationException($"No syntax creator found for {link.ToBlock.Connectable.GetType().FullName}.");
			
			if (!(creator is ITypeProxyBlockSyntaxCreator))
				continue;

			creator.CreateBlockSyntax(link.ToBlock, link, bodySyntax);
		}
	}

	/// <summary>
	/// Determines whether data is pushed from the port given
	/// </summary>
	/// <param name="port">The port to find the links to look for Data flow lines on</param>
	/// <returns>True if data flow lines are attached</returns>
	public bool IsDataPushedFromPort(IConnectionPort port)
	{
		return port.OutgoingLinks.Any(IsLinkPushingData);
	}

	/// <summary>
	/// Gets the de-pickled object that was in the Constructed syntax for the block to retrieve 
	/// data for a second time
	/// </summary>
	/// <param name="block">The block to get the fitting from</param>
	/// <param name="actualText">The actual text to look up</param>
	public IFittingBlock GetFitting(IConnectionBlock block, string actualText)
	{
		return mFittingBlockResolutionService.GetFitting(block, actualText);
	}

	/// <summary>
	/// Given an OUTPORT, this is the proper way to resolve the constructed statements for the block
	/// </summary>
	/// <param name="port">The output port</param>
	public Syntax GetPortSyntax(IConnectionPort port)
	{
		return mSyntaxCreationService.GetPortSyntax(port);
	}

	/// <summary>
	/// Gets the appropriate assignment syntax for the port given
	/// </summary>
	/// <param name="port">The port to assign the value to</param>
	public Syntax GetAssignmentSyntax(IConnectionPort port)
	{
		return mSyntaxCreationService.GetAssignmentSyntax(port);
	}

	/// <summary>
	/// Creates the 'ToDo' syntax for the given block
	/// </summary>
	/// <param name="block">The ToDo block to inspect</param>
	public ToDoSyntax CreateToDoSyntax(IToDoMethodBlock block)
	{
		return mSyntaxCreationService.CreateToDoSyntax(block);
	}

	/// <summary>
	/// Creates the commented block syntax if the block is anchored and comments
	/// are to be included
	/// </summary>
	/// <param name="commentBlock">The comment block to inspect</param>
	/// <param name="connectionBlockSyntax">The block's syntax to attach to</param>
	public CommentBlockSyntax CreateAnchoredCommentBlockSyntax(ICommentBlock commentBlock, Syntax connectionBlockSyntax)
	{
		return mCommentBlockSyntaxHelper.CreateAnchoredCommentBlockSyntax(commentBlock, connectionBlockSyntax);
	}

	/// <summary>
	/// Creates the commented block syntax if the block is not anchored and comments
	/// are to be included
	/// </summary>
	/// <param name="commentBlock">The comment block to inspect</param>
	/// <param name="bodySyntax">The body syntax to insert it into</param>
	public void CreateFreeFloatingCommentBlockSyntax(ICommentBlock commentBlock, BodySyntax bodySyntax)
	{
		mCommentBlockSyntaxHelper.CreateFreeFloatingCommentBlockSyntax(commentBlock, bodySyntax);
	}

	/// <summary>
	/// Creates child body syntax for the outgoing links of the block given
	/// </summary>
	/// <param name="block">The block which all the outgoing links come from</param>
	/// <param name="syntaxCreator">The syntax creator</param>
	/// <param name="bodySyntax">The body syntax to push the new statements into</param>
	public void CreateBlockOutputSyntax(IConnectionBlock block, IBlockSyntaxCreator syntaxCreator, BodySyntax bodySyntax)
	{
		if (block == null) throw new ArgumentNullException("block");
		if (syntaxCreator == null) throw new ArgumentNullException("syntaxCreator");
		if (bodySyntax == null) throw new ArgumentNullException("bodySyntax");

		// Type proxy statements are written before the other pushed-data statements, and execution
		// children before decision switches. Method creators also emit casts for unconnected
		// execution ports, catch creators skip the default execution path, and wait-for-event
		// creators skip decision syntax.
		CreateTypeProxySyntax(block, bodySyntax);
		CreatePushedDataSyntax(block, bodySyntax);

		if (syntaxCreator is IMethodBlockSyntaxCreator)
			CreateUnconnectedCastTypeSyntax(block, bodySyntax);

		if ( !(syntaxCreator is ICatchBlockSyntaxCreator) )
			CreateChildSyntax(block.DefaultExecutionOutPort, bodySyntax);

		if ( !(syntaxCreator is IWaitForEventBlockSyntaxCreator))
			CreateDecisionSyntax( block, bodySyntax );
	}

	private void CreatePushedDataSyntaxInternal(IEnumerable<IAutomationLink> outgoingLinks, BodySyntax bodySyntax)
	{
		var links = outgoingLinks.Where(IsLinkPushingData);

		foreach (var link in links)
		{
			//---Avoid creating syntax in here if the link points to a block that has been syntaxized already
			//   this fixes the issue of double syntax that can be found sometimes, namely for assignments
			//   where the left is an variable and the right is a method.
			if (mSession.GetSyntax(link.ToBlock) != null)
				continue;

			// A target that already has syntax was skipped above, so a creator is looked up only
			// for blocks not yet generated.
			var creator = mSession.GetSyntaxCreator(link.ToBlock);
			if (creator == null) throw new ApplicationException($"No syntax creator found for {link.ToBlock.Connectable.GetType().FullName}.");
			
			if (creator is ITypeProxyBlockSyntaxCreator)
				continue;	// handled by CreateTypeProxySyntax

			creator.CreateBlockSyntax(link.ToBlock, link, bodySyntax);
		}
	}

	private void CreateUnconnectedCastTypeSyntax(IConnectionBlock block, BodySyntax bodySyntax)
	{
		var standardBlock = block as IStandardConnectionBlock;
		if (standardBlock == null)
			return;

		foreach(var fitting in standardBlock.GetBodyFittings())
		{
			// An execution body port that nothing consumes, and whose syntax carries a cast type
			// name, is written out as a standalone statement ending in a semicolon.
			if (fitting.OutPort != null &&
				fitting.OutPort.PortStyle == ConnectionPortStyle.Execution &&
				!fitting.OutPort.Connected )
			{
				var portSyntax = GetPortSyntax(fitting.OutPort);
				if (portSyntax is ICastTypeNameSyntax castTypeNameSyntax && castTypeNameSyntax.CastTypeName != null)
				{
					bodySyntax.Add(portSyntax);
					portSyntax.AddAfter(new SemiColonToken());
				}
			}
		}
	}

	private bool IsLinkPushingData(IAutomationLink link)
	{
		//---Only return true for data links
		if (!link.IsDataLink)
			return false;

		//---If the TO block is both of these (see MethodBuilder), it's actually an execution
		//   link, and not a data link.  
		if (link.ToBlock.ExecutionConnected) return false;
		// A data link counts as pushing data only when its target block is not execution-connected
		// and does not require execution. For example, ExecutionConnected false and
		// RequiresExecution false gives true.
		return !link.ToBlock.RequiresExecution;
	}
}
