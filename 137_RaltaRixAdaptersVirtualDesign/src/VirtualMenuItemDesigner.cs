/*
 * Designer for a single virtual menu item. Initialize must run first, because every other member
 * reads the VirtualMenuItem it stores. CreateControl registers each of the item's
 * semicolon-separated file references with the adapter before the base class builds the control.
 * Names are taken from the item's text, then from its virtual class name, then from the base
 * default. Match rules are tried from the most to the least specific, and the first rule that
 * validates is kept. Selection and hit-testing always resolve to this designer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.VirtualMatchRules;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Targets;
using IControl = RaltaRix.Adapters.IControl;
using ITarget = RaltaRix.Adapters.ITarget;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualMenuItemDesigner : VirtualObjectDesigner
    {
        private VirtualMenuItem mVirtualObject;

        private VirtualMenuItem VirtualMenuItem { get { return mVirtualObject; } }

        public override IControl CreateControl(string name)
        {
            var fileRef = VirtualMenuItem.GetFileReferences();
            if (!string.IsNullOrEmpty(fileRef))
            {
                // A value such as "a.dll;b.dll" adds two references. Every piece from Split is
                // passed on, including an empty piece left by a trailing separator.
                string[] fileReferences = fileRef.Split(';');
                foreach (string file in fileReferences)
                {
                    Adapter.AddFileReference(file);
                }
            }

            return base.CreateControl(name);
        }

        public override void Initialize(IComponent component)
        {
            mVirtualObject = component as VirtualMenuItem;

            if (mVirtualObject == null) throw new BaseApplicationException("Component is not a VirtualMenuItem.");

            base.Initialize(component);
        }

        public override Type GetControlType()
        {
            return typeof(VirtualControls.VirtualMenuItem);
        }

        /// <summary>
        /// Inverting does nothing for menu items.
        /// </summary>
        protected override void Invert() { }

        protected override ITarget GetParentTarget(IControl control)
        {
            // The parent comes from the stored menu item, not from the control argument.
            return mVirtualObject.Parent;
        }

        protected override string CreateUniqueName()
        {
            // Text takes precedence over VirtualClassName. Each is skipped only when it is null or
            // empty, so an item with no text but with class name X is named from X.
            string text = VirtualMenuItem.Text;
            if (!string.IsNullOrEmpty(text))
                return CreateUniqueName(text);

            string virtualClassName = VirtualMenuItem.VirtualClassName;
            if (!string.IsNullOrEmpty(virtualClassName))
                return CreateUniqueName(virtualClassName);

            return base.CreateUniqueName();
        }

        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            var virtualMenuItem = control.Target as VirtualMenuItem;
            // Without a virtual menu item target, no rule is attempted and false is returned.
            if (virtualMenuItem == null) return false;
            
            // The rules are tried in this order: TorrovioId, path, id, index. Each later rule runs
            // only if every earlier one failed to create a valid rule, and true is returned as
            // soon as one succeeds.
            bool retVal = TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption);
            if (!retVal)
            {
                retVal = CreateVirtualMenuItemPathMatchRule(control, provider);
                // To support backward compatability
                if (!retVal)
                {
                    retVal = CreateVirtualMenuItemIdMatchRule(control, provider);
                    if(!retVal)
                    {
                        retVal = CreateVirtualMenuItemIndexMatchRule(control, provider);
                    }
                }
            }
            return retVal;
        }

        protected override bool CreateTorrovioIdMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreateAndValidateMatchRule(typeof(TorrovioIdMatchRule), control, provider);
        }

        private bool CreateVirtualMenuItemIndexMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreateAndValidateMatchRule(typeof(VirtualMenuItemIndexMatchRule), control, provider);
        }

        private bool CreateVirtualMenuItemPathMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreateAndValidateMatchRule(typeof(VirtualMenuItemPathMatchRule), control, provider);
        }

        private bool CreateVirtualMenuItemIdMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreateAndValidateMatchRule(typeof(VirtualMenuItemIdMatchRule), control, provider);
        }

        protected override bool AllowSelection(string mode)
        {
            return true;
        }

        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
        {
            return this;
        }

        /// <summary>
        /// Flashing uses the same highlight as normal selection.
        /// </summary>
        public override void FlashHighlight()
        {
            Highlight();
        }
    }
}
