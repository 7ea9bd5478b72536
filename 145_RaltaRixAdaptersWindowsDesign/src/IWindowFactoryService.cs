using RaltaRix.Adapters.Windows;
using RaltaRix.Runtimes;

namespace RaltaRix.Adapters.Windows.Design
{
    /// <summary>
    /// Defines methods for adding new factories to a Windows process and
    /// a Windows module.
    /// </summary>
    public interface IWindowFactoryService
    {
        /// <summary>
        /// Adds zero or more new factories to the given process that can instantiate objects
        /// needed by the designer.
        /// </summary>
        /// <remarks>
        /// <para>
        ///     This method will allow an implementor to add its own custom factories
        ///     to the given process.
        /// </para>
        /// </remarks>
        void AddProcessFactories(IWindowsProcess process);

        /// <summary>
        /// Adds a new factory to the given module that can instantiate the objects
        /// needed by the designer.
        /// </summary>
        /// <remarks>
        /// <para>
        ///     This method will allow an implementor to add its own custom factories
        ///     to the given module.
        /// </para>
        /// </remarks>
        void AddModuleFactory(IWindowsModule module);
    }
}
