/*
 * Declares generating a script from code, reporting success and the resulting script file path.
 */
namespace Torrovio.Design.Services;

public interface IScriptGeneratorService
{
    bool TryGenerateScript(string code, out string scriptFilePath);
}
