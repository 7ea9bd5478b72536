/*
 * Switch node: the base switch layout with the Switch keyword and the given parameter list.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class SwitchSyntax : BaseSwitchSyntax
    {
        public SwitchSyntax(ParameterListSyntax parameterList) : base(Keyword.Switch, parameterList)
        {
        }
        
    }
}
