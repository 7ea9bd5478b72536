using System.ComponentModel;

namespace Torrovio.Environments.Design.Models
{
    /// <summary>
    /// Highlights an instance property that has overrides associated
    /// </summary>
    public class OverrideInstancePropertyItemModel
    {
        /// <summary>
        /// UI Component containing the instance property with overrides
        /// </summary>
        public IComponent Component { get; set; }
        /// <summary>
        /// Property that has overrides
        /// </summary>
        public PropertyDescriptor PropertyDescriptor { get; set; }
    }
}
