/*
 * String switch node: the base switch layout with the StringSwitch keyword and the given parameter
 * list.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class StringSwitchSyntax : BaseSwitchSyntax
    {
        public StringSwitchSyntax(ParameterListSyntax parameterList) : base(Keyword.StringSwitch, parameterList)
        {
        }
    }
}
