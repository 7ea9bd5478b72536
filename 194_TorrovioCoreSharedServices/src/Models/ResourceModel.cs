using System.Collections.Generic;

namespace Torrovio.Core.Shared.Models
{
    /// <summary>
    /// Named resource values, kept in a resource file as serialized text.
    /// </summary>
    public class ResourceModel
    {
        /// <summary>
        /// The resources by name.
        /// </summary>
        public Dictionary<string, object> Resources { get; set; } = new Dictionary<string, object>();

        public bool Contains(string resourceName)
        {
            return Resources.ContainsKey(resourceName);
        }

        public void Add(string resourceName, object resourceValue)
        {
            Resources[resourceName] = resourceValue;
        }

        public void Delete(string resourceName)
        {
            Resources.Remove(resourceName);
        }

        public object Get(string resourceName)
        {
            return Resources.TryGetValue(resourceName, out var value) ? value : null;
        }

        public void Clear()
        {
            Resources.Clear();
        }
    }
}
