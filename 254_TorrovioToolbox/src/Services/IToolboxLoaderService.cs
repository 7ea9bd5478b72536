/*
 * Declares a single call that builds the whole toolbox model for a category filter.
 */
using Torrovio.Toolbox.Models;
using Torrovio.RaltaRix;

namespace Torrovio.Toolbox.Services
{
    public interface IToolboxLoaderService
    {
        public ToolboxModel GetModel(ToolboxCategoryFilter filter);
    }
}
