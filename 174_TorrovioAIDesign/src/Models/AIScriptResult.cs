namespace Torrovio.AI.Design.Models
{
    /// <summary>
    /// The result of the AI script query window: the script file made, or the code alone.
    /// </summary>
    public class AIScriptResult
    {
        public string Path { get; set; }

        public string Code { get; set; }

        public string Query { get; set; }
    }
}
