namespace Torrovio.Scripting.Design.UI.Controls
{
    /// <summary>
    /// The service key under which the studio's script text control (<see cref="ScriptTextControl"/>) is registered.
    /// </summary>
    public interface IScriptTextControl
    {
    }
}
