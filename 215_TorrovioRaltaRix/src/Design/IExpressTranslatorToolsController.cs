/*
 * Shows or hides the native control explorer.
 */
namespace Torrovio.RaltaRix.Design;

public interface IExpressTranslatorToolsController
{
    void ShowNativeControlExplorer();
    void HideNativeControlExplorer();
}
