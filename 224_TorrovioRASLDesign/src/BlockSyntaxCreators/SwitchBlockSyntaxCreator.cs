/*
 * Creates the switch syntax for Switch controls as a SwitchSyntax with an empty parameter list;
 * all other behaviour is inherited from BaseSwitchBlockSyntaxCreator.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using RaltaRix;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Controls;
using Torrovio.RASL.Syntax;


[Service( typeof( ISwitchBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class SwitchBlockSyntaxCreator : BaseSwitchBlockSyntaxCreator<global::RaltaRix.Controls.Switch>, ISwitchBlockSyntaxCreator
{
	protected override BaseSwitchSyntax CreateSyntax()
	{
		return new SwitchSyntax( new ParameterListSyntax() );
	}
}
