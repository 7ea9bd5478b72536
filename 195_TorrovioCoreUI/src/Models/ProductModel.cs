namespace Torrovio.Core.UI.Models
{
    /// <summary>
    /// Define a class to represent ProductModel
    /// </summary>
    public class ProductModel
    {
        /// <summary>
        /// Gets or sets ProductName
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets ProductInformation
        /// </summary>
        public string ProductInformation { get; set; }
    }
}
