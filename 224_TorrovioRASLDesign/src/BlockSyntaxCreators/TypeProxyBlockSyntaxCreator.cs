/*
 * Emits a type proxy statement built from the instance name, a type name and one parameter. The
 * parameter is the input value of the first body fitting.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using System;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;


[Service( typeof( ITypeProxyBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class TypeProxyBlockSyntaxCreator : BaseBlockSyntaxCreator<ConnectableTypeProxy>, ITypeProxyBlockSyntaxCreator
{
	private readonly ITypeResolutionService mTypeResolutionService;

	public TypeProxyBlockSyntaxCreator( ITypeResolutionService typeResolutionService )
	{
		this.mTypeResolutionService = typeResolutionService;
	}

	/// <summary>
	/// Both the concrete class and the interface are accepted, so any IConnectableTypeProxy
	/// qualifies; a null block throws.
	/// </summary>
	public override bool HandlesBlock( IConnectionBlock block )
	{
		if ( block == null )
			throw new ArgumentNullException( nameof( block ) );

		IConnectableHost connectable = block.Connectable;

		return connectable is ConnectableTypeProxy || connectable is IConnectableTypeProxy;
	}

	protected internal override Syntax InternalCreateBlockSyntax( IConnectionBlock block, BodySyntax bodySyntax )
	{
		string? lProxiedTypeName = (block.Connectable as IConnectableTypeProxy)?.ProxiedTypeName;
		// The resolved type's ToString is used if there is one, else the raw name, else an empty
		// string; for example, an unresolvable "Foo" stays "Foo".
		string lTypeName = ( lProxiedTypeName != null ? this.mTypeResolutionService.GetType( lProxiedTypeName )?.ToString() : null ) ?? lProxiedTypeName ?? string.Empty;
		TypeProxySyntax lTypeProxySyntax = new TypeProxySyntax( new IdentifierSyntax( block.Connectable.InstanceName ), new IdentifierSyntax( lTypeName ) );
		IStandardConnectionBlock lStandardConnectionBlock = (IStandardConnectionBlock)block;
		// First throws if the block has no body fittings.
		IFittingBlock lFittingBlock = lStandardConnectionBlock.GetBodyFittings().First();
		Syntax lSyntax = this.BlockSyntaxHelper.GetAssignmentSyntax( lFittingBlock.InPort );
		lTypeProxySyntax.ParameterList.AddParameter( lSyntax );
		bodySyntax.Add( lTypeProxySyntax, 1, true );
		lTypeProxySyntax.AddEndOfStatement();
		return lTypeProxySyntax;
	}
}
