/*
 * Creates the switch syntax for StringSwitch controls as a StringSwitchSyntax with an empty
 * parameter list; everything else is inherited from BaseSwitchBlockSyntaxCreator.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using RaltaRix;
using global::RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;


[Service( typeof( IStringSwitchBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class StringSwitchBlockSyntaxCreator : BaseSwitchBlockSyntaxCreator<Controls.StringSwitch>, IStringSwitchBlockSyntaxCreator
{
	protected override BaseSwitchSyntax CreateSyntax()
	{
		return new StringSwitchSyntax( new ParameterListSyntax() );
	}
}
