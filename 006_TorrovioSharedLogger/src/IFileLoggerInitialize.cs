/*
 * Contract through which FileLoggerFactory configures a freshly created logger before returning
 * it.
 */
namespace Torrovio.Shared.Logger
{
    public interface IFileLoggerInitialize
    {
        void Initialize(
            string loggerName,
            bool configBaseUserPath,
            string configFileName,
            string logFileName,
            string productName,
            bool appData,
            bool asyncOutput);
    }
}
