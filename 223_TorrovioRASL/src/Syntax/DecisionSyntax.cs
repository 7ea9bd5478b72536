using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class DecisionSyntax : BaseSwitchSyntax
    {
        public DecisionSyntax(ParameterListSyntax parameterList) : base(Keyword.Decision, parameterList)
        {
        }
    }
}
