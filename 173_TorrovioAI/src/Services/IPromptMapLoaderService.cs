/*
 * Supplies prompt map configuration; PromptMapService substitutes an empty model for null.
 */
using Torrovio.AI.Models;

namespace Torrovio.AI.Services
{
    public interface IPromptMapLoaderService
    {
        PromptMapConfigModel GetModel();
    }
}
