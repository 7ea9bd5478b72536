using System.Collections.Generic;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Core.UI.Models
{
    /// <summary>
    /// Define a class to represent ProductCategoryModel
    /// </summary>
    public class ProductCategoryModel : ModelBindableBase
    {
        /// <summary>
        /// Gets or sets ProductCategoryName
        /// </summary>
        public string ProductCategoryName { get; set; }

        /// <summary>
        /// Gets or sets Products
        /// </summary>
        public IEnumerable<ProductModel> Products { get; set; }
    }
}
