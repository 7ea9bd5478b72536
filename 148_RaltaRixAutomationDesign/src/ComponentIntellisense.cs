/*
 * Intellisense list for picking a component or member to place as a block. At top level it lists
 * every component from the extended component index: design components and type infos by name, and
 * other sited, visible, non-host components as site name followed by the design component's name
 * in parentheses. Once a component is chosen, it lists that component's public properties, events
 * and methods, then its child components. A period drills into the selected item, and completing
 * the choice asks the automation designer to create a block at the view's intellisense location.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design
{
    public class ComponentIntellisense : BaseIntellisense
    {
        #region Variables      
        /// <summary>
        /// Last design component drilled into; Type1 repopulates from it, and the top-level listing
        /// clears it.
        /// </summary>
        private System.ComponentModel.IComponent mDesignComponent;
        private IExtendedComponentIndexService mExtendedComponentIndexService;
        private Services.IAutomationDesigner mAutomationBlockCreator;
        #endregion


        #region Methods	
        public override void Initialize(IAutomationView view)
        {
            base.Initialize(view);

            // Both services are fetched when the view is attached, and the other methods rely on
            // them, so Initialize must run first.
            mExtendedComponentIndexService = ((IServiceProvider)mView.DesignerHost).GetService<IExtendedComponentIndexService>(true);
            mAutomationBlockCreator = ((IServiceProvider)mView.DesignerHost).GetService<Services.IAutomationDesigner>(true);
        }

        protected override ArrayList GetList(PopulateType populateType, object selectedObject)
        {
            System.ComponentModel.IComponent designComp = null; 
            ArrayList list = new ArrayList();

            // Type1 reuses the remembered design component and Type2 uses the item passed in; any
            // other type, or a null component, falls through to the top-level list.
            switch(populateType)
            {
                case PopulateType.Type1:
                    designComp = mDesignComponent;
                    break;

                case PopulateType.Type2:
                    designComp = (System.ComponentModel.IComponent)selectedObject;
                    break;
            }

            if (designComp == null)
            {
                // The typed prefix and the remembered component are reset, so later dotted text
                // starts from the top again.
                mStartsWith = "";

                mDesignComponent = null;
                foreach(System.ComponentModel.IComponent comp in mExtendedComponentIndexService.GetAllComponents())
                {
                    // force DesignComponentTypeInfo instances to be shown.
                    if (comp is IDesignComponent || comp is DesignComponentTypeInfo)
                    {
                        int imageIndexForType = GetImageIndexForType(Reflector.GetTypeFromInstance(comp, false));
                        list.Add(new ListItem(((IDesignComponent)comp).Name, comp, imageIndexForType));				
                    }
                    else if (comp.Site != null && (!(comp is IConnectableHost)) && CanShowComponent(comp))
                    {
                        IDesignComponent dc = HierarchyHelper.GetDesignComponentForInstance(comp);
                        int imageIndexForType = GetImageIndexForType(Reflector.GetTypeFromInstance(comp, false));
                        list.Add(new ListItem(comp.Site.Name + " (" + dc.Name + ")", comp, imageIndexForType));
                    }
                }
            }
            else
            {
                Type type = Reflector.GetTypeFromInstance(designComp, false);

                // Image indexes 0, 1 and 2 mark properties, events and methods. Methods include
                // Reflector's system methods and skip special names such as property accessors and
                // event add and remove methods.
                foreach (MemberInfo info in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    list.Add(new ListItem(info.Name, designComp, info, 0));

                foreach (MemberInfo info in type.GetEvents(BindingFlags.Public | BindingFlags.Instance))
                    list.Add(new ListItem(info.Name, designComp, info, 1));

                List<MethodInfo> methods = new List<MethodInfo>(type.GetMethods(BindingFlags.Public | BindingFlags.Instance));
                methods.AddRange(Reflector.GetSystemMethods(type));

                foreach (MethodInfo minfo in methods)
                {
                    if(!minfo.IsSpecialName)
                        list.Add(new ListItem(minfo.Name, designComp, minfo, 2));
                }

                // Only design components and type infos are remembered and have their children
                // listed.
                if (designComp is IDesignComponent || designComp is DesignComponentTypeInfo)
                {
                    mDesignComponent = designComp;
                    foreach (System.ComponentModel.IComponent comp in HierarchyHelper.GetAllChildren(designComp))
                    {
                        if (comp is IDesignComponent || comp is DesignComponentTypeInfo)
                        {
                            int imageIndexForType = GetImageIndexForType(Reflector.GetTypeFromInstance(comp, false));
                            list.Add(new ListItem(((IDesignComponent)comp).Name, comp, imageIndexForType));
                        }
                        else if (comp.Site != null && !(comp is IConnectableHost) && CanShowComponent(comp))
                        {
                            int imageIndexForType = GetImageIndexForType(Reflector.GetTypeFromInstance(comp, false));
                            list.Add(new ListItem(comp.Site.Name, comp, imageIndexForType));
                        }
                    }
                }
            }
            return list;
        }

        protected override void CompleteAction()
        {
            // The list is hidden first, so it closes even when nothing is selected and no block is
            // created.
            Visible = false;
            ListItem selected = GetSelectedItem();

            if (selected != null)
            {
                mAutomationBlockCreator.CreateComponentBlock(mView.IntellisenseLocation.X, mView.IntellisenseLocation.Y, selected.GetComponent(),
                    new MemberInfo[]{selected.GetMemberInfo()});
            }
        }

        protected override bool PeriodKeyPressed(bool addPeriod)
        {
            ListItem currentItem = GetSelectedItem();

            // An item that cannot have children leaves the list unchanged and returns false.
            if (!currentItem.CanHaveChildren)
                return false;

            System.ComponentModel.IComponent designComp = currentItem.GetComponent();

            PopulateIntellList(PopulateType.Type2, designComp);

            if (designComp is IDesignComponent || designComp is DesignComponentTypeInfo)
            {
                // The text box shows the dotted path; for example, prefix "Main" and child
                // "Timer1" become "Main.Timer1".
                if(mStartsWith.Length > 0)
                    SetTextBox(mStartsWith + "." + ((IDesignComponent)designComp).Name);
                else
                    SetTextBox(((IDesignComponent)designComp).Name);
            }
            else if (designComp.Site != null && !(designComp is IConnectableHost))
            {
                if (mStartsWith.Length > 0)
                    SetTextBox(mStartsWith + "." + designComp.Site.Name);
                else
                    SetTextBox(designComp.Site.Name);
            }
            return true;
        }

        protected override string GetSelItemText()
        {
            // Member items use their own text; component items fall back to the design name or
            // site name, or an empty string.
            if (GetSelectedItem().GetMemberInfo() != null)
                return GetSelectedItem().ToString();

            System.ComponentModel.IComponent comp = GetSelectedItem().GetComponent();
            if (comp is IDesignComponent || comp is DesignComponentTypeInfo)
            {
                return ((IDesignComponent)comp).Name;
            }
            else if (comp.Site != null && !(comp is IConnectableHost))
            {
                return comp.Site.Name;
            }
            return "";
        }

        protected bool CanShowComponent(System.ComponentModel.IComponent comp)
        {
            // Each of the three attributes hides the component when present and set to false; an
            // absent attribute counts as visible.
            ObjectExplorerAttribute oxa = HierarchyHelper.GetSingleAttribute(comp.GetType(), typeof(ObjectExplorerAttribute), true) as ObjectExplorerAttribute;

            if (oxa != null && !oxa.Show)
                return false;

            DesignTimeVisibleAttribute dtva = HierarchyHelper.GetSingleAttribute(comp.GetType(), typeof(DesignTimeVisibleAttribute), true) as DesignTimeVisibleAttribute;

            if (dtva != null && !dtva.Visible)
                return false;

            BrowsableAttribute ba = HierarchyHelper.GetSingleAttribute(comp.GetType(), typeof(BrowsableAttribute), true) as BrowsableAttribute;

            if (ba != null && !ba.Browsable)
                return false;

            ConnectableScope scope = ExtendedProperty.GetScope(comp);

            // Locally scoped components are shown only when they belong to the root component
            // being designed.
            if (scope == ConnectableScope.Local)
            {
                if (HierarchyHelper.GetDesignComponentForInstance(comp) != mView.DesignerHost.RootComponent)
                    return false;
            }
            return true;
        }
        #endregion
    }
}
