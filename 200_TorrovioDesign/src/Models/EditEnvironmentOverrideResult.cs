/*
 * Plain result holder that groups a component identity, a property descriptor and a dynamic item
 * object.
 */
using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.Design.DynamicItems;

namespace Torrovio.Design.Models
{
    public class EditEnvironmentOverrideResult
    {
        public ComponentIdentity ComponentIdentity { get; set; }
        public PropertyDescriptor PropertyDescriptor { get; set; }
        public DynamicItemObject DynamicItem { get; set; }
    }
}
