/*
 * TreeView shown in a property-grid drop-down to pick one component, which it reports as a
 * ReferenceIdentity. The constructors collect candidates either from a component index service or,
 * through an ISelectionControlBridge taken from the provider, from a design component and its
 * global container. CreateComponentsTree then groups each candidate under a top-level node for its
 * design-component parent and adds a trailing "(none)" node. Two hashtables map nodes and
 * components both ways, and a third caches one image index per component type. OnAfterSelect turns
 * the chosen node's component into the selected id. A click on a child node or "(none)", or the
 * Enter key, closes the drop-down through the editor service, after which the caller reads
 * SelectedComponent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Linq;
using RaltaRix.Reflection;
using RaltaRix.Utils;

namespace RaltaRix.Controls.Design
{
    /// <summary>
    /// Hidden from the toolbox, so instances come only from code such as the type editors.
    /// </summary>
    [ToolboxItem(false)]
    public class ImplementsInterfaceSelectionControl : TreeView
    {
        /// <summary>
        /// Defines a delegate used for filtering out, or including, components.
        /// </summary>
        public delegate bool IncludeComponentDelegate(IComponent comp);

        /// <summary>
        /// Used only to close the hosting drop-down.
        /// </summary>
        private readonly IWindowsFormsEditorService mEditorService;
        // the bridge to the selection control for obtaining data from the design time host.
        private readonly RaltaRix.Design.ISelectionControlBridge mSelectionControlBridge;
        /// <summary>
        /// When null, any component's selection is accepted; otherwise the component's type must be
        /// assignable to it or the component must be an automator.
        /// </summary>
        private Type                        mInterfaceType=null;
        /// <summary>
        /// mNodeFromComp lets every component with the same design parent share one top-level node;
        /// mCompFromNode lets the select handler find the component behind a node.
        /// </summary>
        private Hashtable                            mNodeFromComp=new Hashtable(5);
        private Hashtable                            mCompFromNode=new Hashtable(5);
        /// <summary>
        /// Caches one image-list index per component type, so each type's bitmap is added only
        /// once.
        /// </summary>
        private Hashtable mImageIndexFromType = new Hashtable();
        /// <summary>
        /// The trailing "(none)" entry; selecting it resets the selection to Empty.
        /// </summary>
        private TreeNode                     mNoneNode=null;
        // the selected item.
        private RaltaRix.Design.ReferenceIdentity mSelectedUniqueId = RaltaRix.Design.ReferenceIdentity.Empty;

        /// <summary>
        /// Selection control that takes an Interface to search for in component recusrion.
        /// </summary>
        /// <param name="interfaceType"></param>
        /// <param name="editorService"></param>
        /// <param name="componentIndexService"></param>
        /// <param name="designComponent"></param>
        /// <param name="searchAllControls"></param>
        /// <param name="currentValue"></param>
        public ImplementsInterfaceSelectionControl(Type interfaceType,
            IWindowsFormsEditorService editorService,
            RaltaRix.Design.IExtendedComponentIndexService componentIndexService,
            RaltaRix.Design.IDesignComponent designComponent,
            bool searchAllControls,
            object currentValue):this(interfaceType,null, editorService, componentIndexService, designComponent, searchAllControls, currentValue)
        {
        }

        /// <summary>
        /// Selection control that takes an Interface to search for in component recusrion.
        /// </summary>
        /// <param name="filterDelegate"></param>
        /// <param name="editorService"></param>
        /// <param name="componentIndexService"></param>
        /// <param name="designComponent"></param>
        /// <param name="searchAllControls"></param>
        /// <param name="currentValue"></param>
        public ImplementsInterfaceSelectionControl(IncludeComponentDelegate filterDelegate,IWindowsFormsEditorService editorService,
            RaltaRix.Design.IExtendedComponentIndexService componentIndexService,
            RaltaRix.Design.IDesignComponent designComponent,
            bool searchAllControls,
            object currentValue):this(null,filterDelegate, editorService, componentIndexService, designComponent, searchAllControls, currentValue)
        {
        }

        /// <summary>
        /// Index-service constructor: it validates its services, seeds the selection from
        /// currentValue, loads the images and builds the tree from the index service's components.
        /// </summary>
        public ImplementsInterfaceSelectionControl(Type interfaceType,IncludeComponentDelegate filterDelegate,
            IWindowsFormsEditorService editorService,
            RaltaRix.Design.IExtendedComponentIndexService componentIndexService,
            RaltaRix.Design.IDesignComponent designComponent,
            bool searchAllControls,
            object currentValue)
        {
            // validate the construction parameters.
            if(editorService==null)
                throw new ArgumentNullException("editorService");
            // The index service is the only source of components on this path, so it is required.
            if(componentIndexService==null)
                throw new ArgumentNullException("componentIndexService");
            if(designComponent==null)
                throw new ArgumentNullException("designComponent");

            // get the selected component (if any is provided)
            if(currentValue==null)
                mSelectedUniqueId=RaltaRix.Design.ReferenceIdentity.Empty;
            else
            {
                // attempt to down-cast the current value to a rference identity type
                mSelectedUniqueId = currentValue as RaltaRix.Design.ReferenceIdentity;
                //If they didn't pass in a unique ID, it's an error.
                if(mSelectedUniqueId == null)
                {
                    // A current value that is not a ReferenceIdentity is traced as an error and
                    // treated as Empty, so construction still succeeds.
                    RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.DESIGNER, string.Format("ImplementsInterfaceSelectionControl constructor" +
                        " - currentValue is not of type ReferenceIdentity.  currentValue: '{0}'", currentValue));
                    mSelectedUniqueId = RaltaRix.Design.ReferenceIdentity.Empty;
                }
            }

            // capture the type of interface used for filtering the control.
            mInterfaceType=interfaceType;

            // cache the edit service
            mEditorService = editorService;

            // set up the image list and add our "None" image..
            this.ImageList=new ImageList();
            // The "(none)" bitmap is added first, so it sits at index 0, which mNoneNode uses;
            // type images from GetImageIndex come after it.
            Bitmap image=ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design.Data.None.bmp") as Bitmap;
            image = ImageHelper.MakeTransparent(image);
            this.ImageList.Images.Add(image);

            // With no interface type every indexed component is listed; otherwise only those the
            // index service reports as implementing it.
            IComponent[] comps;
            // create the list of components.
            if(interfaceType==null)
            {
                // add all components.
                comps=componentIndexService.GetAllComponents();
            }
            else
            {
                // add only specific components.
                comps=componentIndexService.GetImplementingComponents(interfaceType);
            }

            // No root design component is passed, so a component that is its own design parent is
            // grouped under itself.
            CreateComponentsTree(comps,filterDelegate);
        }

        /// <summary>
        /// Convenience constructor for callers without extra components; the cast gives the null
        /// the type of the extra-component list and selects the provider-based constructor.
        /// </summary>
        public ImplementsInterfaceSelectionControl(Type interfaceType, IncludeComponentDelegate filterDelegate, IWindowsFormsEditorService editorService,
            RaltaRix.Design.IDesignComponent designComponent, IServiceProvider provider, object currentValue) : this(interfaceType,filterDelegate,editorService,
            designComponent, provider, (IEnumerable<IComponent>)null, currentValue)
        {
        }

        /// <summary>
        /// Provider-based constructor: components come from the ISelectionControlBridge service,
        /// from the global container as well as the design component, and otherIncludedComps is
        /// appended at the end.
        /// </summary>
        public ImplementsInterfaceSelectionControl(Type interfaceType,IncludeComponentDelegate filterDelegate,
            IWindowsFormsEditorService editorService,
            RaltaRix.Design.IDesignComponent designComponent,            
            IServiceProvider provider,
            IEnumerable<IComponent> otherIncludedComps,
            object currentValue)
            {
            // validate the construction parameters.
            if(editorService==null)
                throw new ArgumentNullException("editorService");
            if(designComponent==null)
                throw new ArgumentNullException("designComponent");
            // The provider is required here because the bridge and the screen bounds are both read
            // from it.
            if(provider==null)
                throw new ArgumentNullException("provider");

            // get the selected component (if any is provided)
            if(currentValue==null)
                mSelectedUniqueId=RaltaRix.Design.ReferenceIdentity.Empty;
            else
            {
                // attempt to down-cast the current value to a rference identity type
                mSelectedUniqueId = currentValue as RaltaRix.Design.ReferenceIdentity;
                //If they didn't pass in a unique ID, it's an error.
                if(mSelectedUniqueId == null)
                {
                    RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.DESIGNER, string.Format("ImplementsInterfaceSelectionControl constructor" +
                        " - currentValue is not of type ReferenceIdentity.  currentValue: '{0}'", currentValue));
                    mSelectedUniqueId = RaltaRix.Design.ReferenceIdentity.Empty;
                }
            }

            // get the selector control.
            mSelectionControlBridge = provider.GetService(typeof(RaltaRix.Design.ISelectionControlBridge)) as RaltaRix.Design.ISelectionControlBridge;

            // capture the type of interface used for filtering the control.
            mInterfaceType=interfaceType;

            // cache the edit service.
            mEditorService = editorService;

            // setup the image list and add our "None" image.
            this.ImageList=new ImageList();
            // Same "(none)" image setup as the other constructor, keeping it at index 0.
            Bitmap image=ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Controls.Design.Data.None.bmp") as Bitmap;
            image = ImageHelper.MakeTransparent(image);
            this.ImageList.Images.Add(image);

            List<IComponent> comps;
            List<IComponent> globalComps=null;
            // When the provider has no bridge, every bridge call below yields null, and only
            // otherIncludedComps can fill the tree.
            RaltaRix.Design.IDesignComponent globalParent = mSelectionControlBridge?.GetGlobalContainer(designComponent.Id);

            // create the list if the interface is null.
            if(interfaceType==null)
            {
                // add all components.
                comps=mSelectionControlBridge?.GetChildComponents(designComponent).ToList();
                // The global container's children are added only when it is a different component,
                // so that no component is listed twice.
                if(globalParent != null && globalParent.Id != designComponent.Id)
                    // we're not already at the global parent, so add those as well, so we can point to global items.
                    globalComps = mSelectionControlBridge?.GetChildComponents(globalParent).ToList();                
            }
            else
            {
                // add only specific components.
                comps=mSelectionControlBridge?.GetChildComponentsByType(designComponent,interfaceType).ToList();
                // Same rule as above, but filtered by the interface type on both levels.
                if(globalParent != null && globalParent.Id != designComponent.Id)
                    // we're not already at the global parent, so add those as well, so we can point to global items.
                    globalComps = mSelectionControlBridge?.GetChildComponentsByType(globalParent, interfaceType).ToList();
            }

            // Global components go after local ones: 3 local and 2 global give a list of 5 with
            // the global ones last; if no local list exists, the global list is used alone.
            if(globalComps != null && globalComps.Any())
                // add global parant items to the end of tree nodes for this group.
                comps = comps != null ? comps.Concat(globalComps).ToList() : globalComps;

            // add any other included comps to the end of the list.
            if(otherIncludedComps != null && otherIncludedComps.Any())
                (comps = comps ?? new List<IComponent>()).AddRange(otherIncludedComps);

            // The design component is passed as the root, so components that are their own design
            // parent are grouped under it.
            CreateComponentsTree(comps,filterDelegate,designComponent);
            // Placed directly under the edited property row when the provider exposes its bounds.
            this.SetBounds(provider);
        }

        /// <summary>
        /// Holds the last accepted selection, or the initial current value, or Empty.
        /// </summary>
        public RaltaRix.Design.ReferenceIdentity SelectedComponent
        {
            get { return (mSelectedUniqueId);}
        }

        /// <summary>
        /// Reads a public AccessibilityObject property from the provider by reflection; if there is
        /// none, the bounds are left as they are.
        /// </summary>
        private void SetBounds(IServiceProvider provider)
        {
            if(provider==null)
                return;

            // get the accessibility object from the provider, if it exposes one.
            var accessibilityObject = provider.GetType().GetProperty("AccessibilityObject")?.GetValue(provider) as AccessibleObject;

            if (accessibilityObject != null)
            {
                Rectangle bounds=accessibilityObject.Bounds;
                // Moves the control down by one row, so a row at Y=40 with height 16 gives a top
                // edge of 56 with the row's width kept.
                bounds.Y+=bounds.Height;
                this.Bounds=bounds;
            }
        }

        /// <summary>
        /// Returns -1 for null, so the node shows no image; otherwise it adds the type's small
        /// image on first use and reuses the cached index after that.
        /// </summary>
        private int GetImageIndex(IComponent comp)
        {
            if(comp==null)
                return -1;

            int                  nIndex=-1;
            Image            image=null;

            // get the component type.
            Type compType = Reflector.GetTypeFromInstance(comp,false);

            // see if we're already got an image index for the type.
            if(mImageIndexFromType.ContainsKey(compType))
                return (int)mImageIndexFromType[compType];
            
            // get the image from the component using the component type.
            image=ImageHelper.GetSmallImageFromAttribute(compType);

            // add the image and store the index.
            nIndex=this.ImageList.Images.Add(image,Color.Transparent);

            // cache the index for the type.
            mImageIndexFromType[compType]=nIndex;
			
            // On a first call the new index is at least 1, because index 0 holds the "(none)"
            // image.
            return (nIndex);
        }

        /// <summary>
        /// Builds two levels: top-level nodes for design parents with component nodes under them,
        /// then the "(none)" node last.
        /// </summary>
        private void CreateComponentsTree(IEnumerable<IComponent> components,IncludeComponentDelegate filterDelegate, RaltaRix.Design.IDesignComponent rootDesignComponent=null)
        {
            // A null list returns before the "(none)" node is added, leaving the tree empty and
            // mNoneNode null.
            if(components==null)
                return;

            // Components are added in list order, so local components appear before global ones
            // and before extra components.
            foreach(IComponent comp in components)
            {
                // skip design components unless they are automators.
                if(comp is RaltaRix.Design.IDesignComponent && !(comp is RaltaRix.Automation.IAutomator) &&
                    !typeof(RaltaRix.Automation.Automator).IsAssignableFrom((comp as ComponentTypeInfo)?.FundamentalType))
                    continue;

                // get the parent
                RaltaRix.Design.IDesignComponent     designParent=HierarchyHelper.GetDesignComponentForInstance(comp);
                // A component that is its own design parent is moved under the root design
                // component, so it appears among the caller's group; without a root it stays under
                // itself.
                if(ReferenceEquals(designParent, comp))
                    // the passed in root will be the common GLOBAL Component this item can point to.
                    designParent = rootDesignComponent ?? designParent;

                // if there's no filter, or the the component's type matches
                if(filterDelegate==null || filterDelegate.Invoke(comp))
                {
                    // try to get the parent node.
                    TreeNode parentNode=(TreeNode)mNodeFromComp[designParent];
                    // The first component seen for a parent creates that parent's top-level node,
                    // labelled with the parent's Name; later components reuse it through
                    // mNodeFromComp.
                    if(parentNode==null)
                    {
                        //Create a tree node
                        parentNode=this.Nodes.Add(designParent.Name);
                        parentNode.ImageIndex=GetImageIndex(designParent);

                        // set the selected image to the same as the image since we don't do anything with the selected state.
                        parentNode.SelectedImageIndex=parentNode.ImageIndex;

                        // cache the parent-comp relationship.
                        mNodeFromComp[designParent]=parentNode;
                        // Parent nodes are mapped too, so selecting one can set the id if its type
                        // passes the check in OnAfterSelect.
                        mCompFromNode[parentNode]=designParent;
                    }

                    // add the node under the parent.
                    TreeNode childNode=parentNode.Nodes.Add(comp.Site.Name);
                    // Child labels come from comp.Site.Name, so every listed component needs a
                    // site.
                    childNode.ImageIndex=GetImageIndex(comp);

                    // set the selected image to the same as the image since we don't do anything with the selected state.
                    childNode.SelectedImageIndex=childNode.ImageIndex;

                    // cache the comp-node for each component added.
                    mNodeFromComp[comp]=childNode;
                    // Both directions are cached so that OnAfterSelect can find the component and
                    // a later component with this node as its parent can find the node.
                    mCompFromNode[childNode]=comp;
                }
            }

            // create the none option.
            mNoneNode=this.Nodes.Add("(none)");

            // set the none node image index.
            mNoneNode.ImageIndex=0;

            // set the selected image to the same as the image since we don't do anything with the selected state.
            mNoneNode.SelectedImageIndex=mNoneNode.ImageIndex;
        }

        /// <summary>
        /// Only a click on "(none)" or on a child node closes the drop-down; a click on a top-level
        /// parent node only selects or expands it.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            // call the default method.
            base.OnClick (e);
            // The click position finds the node under the pointer.
            MouseEventArgs mouseArgs = (MouseEventArgs)e;
            
            // get the node clicked on
            TreeNode clickedNode=this.GetNodeAt(mouseArgs.X,mouseArgs.Y);
            
            // if there's no node, return.
            if(clickedNode==null)
                return;
            
            // if the node is the none node, or its not a parent node, close the control
            if(clickedNode==mNoneNode || clickedNode.Parent!=null)
                mEditorService.CloseDropDown();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // call the base method.
            base.OnKeyDown (e);
            // Enter closes the drop-down and keeps whatever OnAfterSelect last accepted.
            if(e.KeyData==Keys.Enter)
                mEditorService.CloseDropDown();
        }

        /// <summary>
        /// Each selection replaces the id only when the component passes the type check; otherwise
        /// the previous id stays.
        /// </summary>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            // call the base method.
            base.OnAfterSelect (e);

            // apend the image index to the selected node text, for "debugging"
            e.Node.Text+=" - "+ e.Node.ImageIndex.ToString();
            
            // check for our  none node.
            if(e.Node==mNoneNode)
                this.mSelectedUniqueId=RaltaRix.Design.ReferenceIdentity.Empty;
            
            // retrieve the component associated with the node.
            IComponent comp=mCompFromNode[e.Node] as IComponent;
            // With interface IFoo, a node whose component neither implements IFoo nor is an
            // automator leaves mSelectedUniqueId unchanged.
            Type compType = Reflector.GetTypeFromInstance(comp,false);
            
            // if there is no interface type, or the interface type is assignble from the component type, set the unique id from the component,
            //   also, if the component is derived from automator - directly assign the selected id
            if(mInterfaceType == null || mInterfaceType.IsAssignableFrom(compType) || comp is RaltaRix.Automation.IAutomator || 
                typeof(RaltaRix.Automation.Automator).IsAssignableFrom((comp as ComponentTypeInfo)?.FundamentalType))
                this.mSelectedUniqueId=new RaltaRix.Design.ReferenceIdentity(RaltaRix.Design.ExtendedProperty.GetUniqueId(comp).ToString());
        }
    }
}
