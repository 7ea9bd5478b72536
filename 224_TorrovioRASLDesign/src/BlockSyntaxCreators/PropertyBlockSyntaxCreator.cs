/*
 * Emits syntax for property blocks. Each body fitting with a connected input becomes an assignment
 * of the connected value to the fitting's port identifier; either side can carry a cast type taken
 * from the member prototypes. Comments anchored to the source block are put in front of the
 * right-hand identifier. If no assignment is made and there is no use-key syntax, each fitting
 * becomes a bare identifier statement instead. The use-key helper is initialized before use, and
 * key-exception syntax is created on every path before returning.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RaltaRix;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;


[Service( typeof( IPropertyBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class PropertyBlockSyntaxCreator : BaseBlockSyntaxCreator<ConnectableProperties>, IPropertyBlockSyntaxCreator
{
	private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;
	private readonly ICastTypeResolutionService mCastTypeResolutionService;
	private readonly IUseKeyBlockSyntaxHelper mUseKeyBlockSyntaxHelper;

	public PropertyBlockSyntaxCreator( IBlockIdentifierResolutionService blockIdentifierResolutionService, ICastTypeResolutionService castTypeResolutionService, IUseKeyBlockSyntaxHelper useKeyBlockSyntaxHelper )
	{
		this.mBlockIdentifierResolutionService = blockIdentifierResolutionService;
		this.mCastTypeResolutionService = castTypeResolutionService;
		this.mUseKeyBlockSyntaxHelper = useKeyBlockSyntaxHelper;
	}

	protected internal override Syntax InternalCreateBlockSyntax( IConnectionBlock block, BodySyntax bodySyntax )
	{
		string lIdentifier = this.mBlockIdentifierResolutionService.GetIdentifierName( block, this.Session.AutomationId );
		// The shared helper is re-initialized with the current session on each call, before
		// CreateUseKeySyntax and the later CreateKeyExceptionSyntax calls use it.
		this.mUseKeyBlockSyntaxHelper.Initialize( this.Session, this.BlockSyntaxHelper, this.mBlockIdentifierResolutionService );
		// Null here means no use-key syntax, which is what allows the identifier fallback further
		// down.
		UseKeySyntax? lUseKeySyntax = this.mUseKeyBlockSyntaxHelper.CreateUseKeySyntax( block, bodySyntax, lIdentifier );
		AssignmentSyntax? lFirstAssignmentSyntax = null;
		// This hard cast means the block must be an IStandardConnectionBlock, or an
		// InvalidCastException is thrown.
		IStandardConnectionBlock lStandardConnectionBlock = (IStandardConnectionBlock)block;
		foreach ( IFittingBlock lFittingBlock in lStandardConnectionBlock.GetBodyFittings() )
		{
			Syntax? lRightSyntax = this.BlockSyntaxHelper.GetAssignmentSyntax( lFittingBlock.InPort );

			// Inputs that are unconnected produce no assignment.
			if ( lRightSyntax == null || lRightSyntax is NotConnectedSyntax )
				continue;

			// Only the first incoming link's source block is used for casts and comments.
			IConnectionBlock? assignFromBlock = lFittingBlock.InPort.IncomingLinks.FirstOrDefault()?.FromConnectionPort?.ConnectionBlock;

			if ( lRightSyntax is IdentifierSyntax rightIdentifierSyntax && assignFromBlock != null )
			{
				// The cast comes from the source block's prototypes, looked up by the target
				// fitting's member name.
				rightIdentifierSyntax = this.GetIdentifierWithCast( assignFromBlock, lFittingBlock.DefaultMemberName, rightIdentifierSyntax );

				IEnumerable<ICommentBlock> lCommentBlocks = this.Session.Document.GetCommentBlocks()
					.Where( c => c.AnchoredPartId == assignFromBlock.PartID );

				StringBuilder lStringBuilder = new StringBuilder();

				foreach ( ICommentBlock commentBlock in lCommentBlocks )
				{
					// Comment syntax is built against the right-hand syntax as it was before the
					// cast was applied.
					CommentBlockSyntax? lCommentBlockSyntax = this.BlockSyntaxHelper.CreateAnchoredCommentBlockSyntax( commentBlock, lRightSyntax );

					if ( lCommentBlockSyntax != null )
						lStringBuilder.Append( lCommentBlockSyntax );
				}

				// The new identifier text is each comment syntax's ToString output, then the
				// identifier value; the cast type is kept.
				lStringBuilder.Append( rightIdentifierSyntax.Value );
				lRightSyntax = new IdentifierSyntax( lStringBuilder.ToString(), rightIdentifierSyntax.CastTypeName );
			}

			// This hard cast assumes the port syntax of a fitting is always an IdentifierSyntax.
			IdentifierSyntax lleftSyntax = (IdentifierSyntax)this.BlockSyntaxHelper.GetPortSyntax( lFittingBlock.InPort );
			lleftSyntax = this.GetIdentifierWithCast( block, lFittingBlock.DefaultMemberName, lleftSyntax );

			AssignmentSyntax lAssignmentSyntax = this.AddAssignmentSyntax( block, lleftSyntax, lRightSyntax, bodySyntax );

			if ( lFirstAssignmentSyntax == null )
				lFirstAssignmentSyntax = lAssignmentSyntax;
		}

		// Once any assignment exists, the fallback identifier path is skipped and the first
		// assignment is returned.
		if ( lFirstAssignmentSyntax != null )
		{
			this.mUseKeyBlockSyntaxHelper.CreateKeyExceptionSyntax( block, bodySyntax );
			return lFirstAssignmentSyntax;
		}

		IdentifierSyntax? lReturnSyntax = null;

		if ( lUseKeySyntax == null )
		{
			foreach ( IFittingBlock lFittingBlock in lStandardConnectionBlock.GetBodyFittings() )
			{
				// The input port is preferred, then the output port; with neither, the name comes
				// from the host and the fitting's ActualText.
				IConnectionPort? connectionPort = lFittingBlock.InPort ?? lFittingBlock.OutPort;
				string lActualIdentifier = connectionPort == null
					? this.mBlockIdentifierResolutionService.GetIdentifierName( block.ConnectableHost, this.Session.AutomationId, lFittingBlock.ActualText )
					: this.mBlockIdentifierResolutionService.GetIdentifierName( connectionPort, this.Session.AutomationId );
				IdentifierSyntax lElementSyntax = this.GetIdentifierWithCast( block, lFittingBlock.DefaultMemberName, new IdentifierSyntax( lActualIdentifier ) );
				bodySyntax.Add( lElementSyntax, 1, true );
				bodySyntax.SyntaxParts.InsertAfter( lElementSyntax, new SemiColonToken() );
				this.Session.AddSyntax( lStandardConnectionBlock, lElementSyntax );

				if ( lReturnSyntax == null )
					lReturnSyntax = lElementSyntax;
			}
		}

		if ( lUseKeySyntax != null )
			this.Session.AddSyntax( lStandardConnectionBlock, lUseKeySyntax );

		this.mUseKeyBlockSyntaxHelper.CreateKeyExceptionSyntax( block, bodySyntax );
		// Gives the first identifier, or else the use-key syntax; with no use-key syntax and no
		// fittings, the result is null.
		return (Syntax)lReturnSyntax ?? lUseKeySyntax;
	}

	/// <summary>
	/// Builds the spaced "left = right" statement with its end of statement, adds it to the body,
	/// and records the right-hand syntax, not the assignment, against the block.
	/// </summary>
	private AssignmentSyntax AddAssignmentSyntax( IConnectionBlock block, IdentifierSyntax identifierSyntax, Syntax rightSyntax, BodySyntax bodySyntax )
	{
		AssignmentSyntax lAssignmentSyntax = new AssignmentSyntax( identifierSyntax, rightSyntax );
		lAssignmentSyntax.AddEndOfStatement();
		lAssignmentSyntax.AssignmentToken.ReplaceLeadingTrivia( TriviaFactory.Space );
		lAssignmentSyntax.AssignmentToken.ReplaceTrailingTrivia( TriviaFactory.Space );
		bodySyntax.Add( lAssignmentSyntax, 1, true );
		this.Session.AddSyntax( block, rightSyntax );
		return lAssignmentSyntax;
	}

	private IdentifierSyntax GetIdentifierWithCast( IConnectionBlock block, string memberName, IdentifierSyntax identifierSyntax )
	{
		// The identifier is returned unchanged when it is null, the member name is blank, the
		// value is empty, or a cast is already set.
		if ( identifierSyntax == null || string.IsNullOrWhiteSpace( memberName ) || string.IsNullOrEmpty( identifierSyntax.Value ) || !string.IsNullOrWhiteSpace( identifierSyntax.CastTypeName ) )
			return identifierSyntax;

		// Names are matched ordinally, so a member named "Text" matches the prototype "Text" but
		// not "text".
		MemberPrototype? memberPrototype = block.Connectable?.MemberPrototypes?.ToList()
			?.FirstOrDefault( prototype => string.Equals( prototype.MemberName, memberName, StringComparison.Ordinal ) );
		string? lCastTypeName = this.mCastTypeResolutionService.ResolveCastTypeFullName( memberPrototype?.CastTypeName );

		if ( lCastTypeName != null )
			return new IdentifierSyntax( identifierSyntax.Value, lCastTypeName );

		return identifierSyntax;
	}
}
