namespace Torrovio.Scripting.Design.UI.Controls
{
    /// <summary>
    /// The service key under which the studio's script xml control (<see cref="ScriptXmlControl"/>) is registered.
    /// </summary>
    public interface IScriptXmlControl
    {
    }
}
