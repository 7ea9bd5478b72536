namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Loads the runtime config settings and hands them to the registered processors, which fill the model.
    /// </summary>
    public interface IRuntimeConfigLoaderService
    {
        void RegisterProcessor(IRuntimeConfigProcessor processor);

        RuntimeConfigModel GetModel();
    }
}
