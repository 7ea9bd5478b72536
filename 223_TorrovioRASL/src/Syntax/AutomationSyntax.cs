namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// The root of an automation's syntax tree: its top-level statements, without braces.
    /// </summary>
    public class AutomationSyntax : BodySyntax
    {
        public AutomationSyntax() : base(false)
        {
        }
    }
}
