namespace Torrovio.Scripting.Design.UI.Controls
{
    /// <summary>
    /// The service key under which the studio's script code control (<see cref="ScriptCodeControl"/>) is registered.
    /// </summary>
    public interface IScriptCodeControl
    {
    }
}
