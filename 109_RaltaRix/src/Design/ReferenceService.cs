using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
    /// <summary>
    /// An <see cref="IReferenceService"/> over the components of one container: each sited
    /// component is a reference, known by its site name. The container is read on every call,
    /// so components added or removed later are seen.
    /// </summary>
    public class ReferenceService : IReferenceService
    {
        private readonly IContainer mContainer;

        public ReferenceService(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            mContainer = container;
        }

        public IComponent GetComponent(object reference)
        {
            IComponent component = reference as IComponent;
            if (component == null)
                return null;

            foreach (IComponent item in mContainer.Components)
            {
                if (object.ReferenceEquals(item, component))
                    return item;
            }

            return null;
        }

        public string GetName(object reference)
        {
            IComponent component = GetComponent(reference);
            if (component == null || component.Site == null)
                return null;

            return component.Site.Name;
        }

        public object GetReference(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            return mContainer.Components[name];
        }

        public object[] GetReferences()
        {
            return GetReferences(typeof(object));
        }

        public object[] GetReferences(Type baseType)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            List<object> references = new List<object>();
            foreach (IComponent item in mContainer.Components)
            {
                if (baseType.IsInstanceOfType(item))
                    references.Add(item);
            }

            return references.ToArray();
        }
    }
}
