using Torrovio.Automation.Design.Models;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Service to Search Type(s) in the loaded Project.
    /// </summary>
    public interface IPickTypeService
    {
        /// <summary>
        /// Gets a model containing collection of <see cref="NamespaceType" /> that have
        /// been marked favorites in this studio instance since the last restart.
        /// Only contains the results applicable to the latest
        /// <see cref="PickTypeModel.LastRequestedFilter" /> request.
        /// </summary>
        PickTypeModel CommonTypesModel { get; }

        /// <summary>
        /// Initialize this service.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets a model that contains type results from all project assemblies
        /// based on the given filter.
        /// </summary>
        /// <param name="filter">Filter details, e.g. type name, numerics, limit per base type, etc.</param>
        PickTypeModel GetModel(PickTypeFilterModel filter = null);

        /// <summary>
        /// Gets a model containing collection of user marked favorite types
        /// in this studio instance since the last restart.
        /// Only returns the results applicable to the latest request.
        /// </summary>
        PickTypeModel GetCommonTypesModel(PickTypeFilterModel filter = null);
    }
}
