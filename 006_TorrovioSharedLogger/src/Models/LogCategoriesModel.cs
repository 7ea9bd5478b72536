/*
 * Holds the Category entries of a LogCategories section; both config processors read it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torrovio.Shared.Logger.Models
{
    public class LogCategoriesModel
    {
        [JsonProperty("Category")]
        public IEnumerable<LogCategoryModel> Categories { get; set; }
    }
}
