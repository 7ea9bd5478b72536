/*
 * Wraps a dependency container and, in one call, registers and resolves the core services, then
 * configures the logger taken from that container and hands it to the static Loggers class.
 */
using Torrovio.Shared;
using System;

namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Class to handle registering dependencies 
    /// </summary>
    public class ContainerRegistrationService
    {
        private readonly IDIContainer mContainer;

        #region Constructor

        public ContainerRegistrationService(IDIContainer container)
        {
            mContainer = container;
        }

        #endregion


        /// <summary>
        /// Register common dependencies used by all modules
        /// </summary>
        public void RegisterCommonServices()
        {
            // A null container is detected only here, not in the constructor.
            if (mContainer == null)
            {
                throw new ArgumentNullException(nameof(mContainer));
            }

            // Register common dependencies
            mContainer.RegisterCoreServices();
            // Resolution has to come before InitializeLogger, which asks the container for an
            // ILogger.
            mContainer.ResolveDependencies();

            InitializeLogger();
        }

        /// <summary>
        /// Initialize logger
        /// </summary>
        private void InitializeLogger()
        {
            var logger = mContainer.GetInstance<ILogger>();

            logger.AddLogFormatter(Loggers.FormatMessage);
            logger.Initialize();

            // Initially set up the logger for Loggers class
            Loggers.Initialize(logger);
        }
    }
}
