/*
 * Declares a check on whether the item with a given id is a startup file.
 */
namespace Torrovio.Design.Services;

public interface IStartupFileAnalyzer
{
    bool IsStartupFile(string id);
}
