/*
 * Declares one call that updates a project, with a flag that forces the update.
 */
namespace RaltaRix.Adapters.ExpressTranslators;

public interface IExpressTranslatorUpdateService
{
    bool UpdateProject(bool forceUpdate);
}
