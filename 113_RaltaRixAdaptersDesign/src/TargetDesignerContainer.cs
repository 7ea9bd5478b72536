using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    /// The design-time <see cref="TargetContainer"/>: besides the targets it keeps each target's
    /// <see cref="ITargetDesigner"/> (made from the target's Designer attribute) and the substitutes
    /// put in place for them.
    /// </summary>
    public class TargetDesignerContainer : TargetContainer, ITargetDesignerContainer {
        private readonly Dictionary<ITarget, ITargetDesigner> mDesigners = new Dictionary<ITarget, ITargetDesigner>();
        private readonly Dictionary<ITarget, ITargetDesigner> mSubstitutes = new Dictionary<ITarget, ITargetDesigner>();

        public TargetDesignerContainer(IComponent parent, IServiceContainer container)
            : base(parent, container) {
        }

        public void AddDesignerSubstitute(ITarget target, ITargetDesigner designer) {
            if (target == null) throw new ArgumentNullException("target");
            if (designer == null) throw new ArgumentNullException("designer");
            lock (SyncRoot) {
                mSubstitutes[target] = designer;
            }
        }

        public void RemoveDesignerSubstitute(ITarget target) {
            if (target == null) return;
            lock (SyncRoot) {
                mSubstitutes.Remove(target);
            }
        }

        public bool IsSubstituted(ITarget target) {
            if (target == null) return false;
            lock (SyncRoot) {
                return mSubstitutes.ContainsKey(target);
            }
        }

        public ITargetDesigner GetDesigner(ITarget target) {
            if (target == null) return null;
            ITargetDesigner designer;
            lock (SyncRoot) {
                if (mSubstitutes.TryGetValue(target, out designer)) return designer;
            }
            return GetOriginalDesigner(target);
        }

        public ITargetDesigner GetOriginalDesigner(ITarget target) {
            if (target == null) return null;
            ITargetDesigner designer;
            lock (SyncRoot) {
                if (mDesigners.TryGetValue(target, out designer)) return designer;
            }

            // The target's own container keeps its designer (targets of added containers too).
            if (!Targets.ContainsKey(target)) {
                foreach (ITargetContainer container in Containers) {
                    ITargetDesignerContainer designerContainer = container as ITargetDesignerContainer;
                    if (designerContainer != null && target.Site != null && target.Site.Container == designerContainer)
                        return designerContainer.GetOriginalDesigner(target);
                }
                return null;
            }

            designer = CreateTargetDesigner(target);
            if (designer == null) return null;
            designer.Initialize(target);
            lock (SyncRoot) {
                mDesigners[target] = designer;
            }
            return designer;
        }

        // The target's Designer attribute for ITargetDesigner names both types by assemblies now merged into
        // this one: a type its assembly-qualified name does not find is looked up by its full name.
        private static ITargetDesigner CreateTargetDesigner(ITarget target) {
            foreach (Attribute attribute in TypeDescriptor.GetAttributes(target)) {
                DesignerAttribute designerAttribute = attribute as DesignerAttribute;
                if (designerAttribute == null || FindType(designerAttribute.DesignerBaseTypeName) != typeof(ITargetDesigner)) continue;
                Type designerType = FindType(designerAttribute.DesignerTypeName);
                if (designerType != null) return Activator.CreateInstance(designerType) as ITargetDesigner;
            }
            return null;
        }

        private static Type FindType(string name) {
            Type type = Type.GetType(name, false);
            string fullName = name.Split(',')[0].Trim();
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                if (type != null) break;
                type = assembly.GetType(fullName, false);
            }
            return type;
        }

        /// <summary>
        /// Creates a target of <paramref name="targetClass"/> in place of <paramref name="originalTarget"/>,
        /// which leaves the container along with its designer.
        /// </summary>
        public ITarget ReplaceTarget(Type targetClass, ITarget originalTarget) {
            if (originalTarget == null) throw new ArgumentNullException("originalTarget");
            ITarget target = CreateTarget(targetClass);
            Remove(originalTarget);
            return target;
        }

        public override void Remove(IComponent component) {
            ITarget target = component as ITarget;
            base.Remove(component);
            if (target == null) return;
            ITargetDesigner designer;
            lock (SyncRoot) {
                mSubstitutes.Remove(target);
                if (!mDesigners.TryGetValue(target, out designer)) return;
                mDesigners.Remove(target);
            }
            designer.Dispose();
        }
    }
}
