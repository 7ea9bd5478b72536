/*
 * Defines a global container design component that holds a list of child components and cannot be
 * started or stopped by the user. Its root designer is named by type string. The attributes keep
 * it off the toolbox, out of import and out of the property viewer. The property overrides only
 * add Browsable(false) and pass values through to the base. It always reports that it should start
 * at runtime.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
    [Designer("Torrovio.GlobalContainer.Design.GlobalContainerRootDesigner, Torrovio.GlobalContainer.Design", typeof(IRootDesigner))]
    [ToolboxBitmap(typeof(GlobalContainer), "GlobalContainer.ico")]
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    [Runnable(false)]
    [Importable(false)]
    [ToolboxCategory(ToolboxCategoryFilter.GlobalContainer)]
    [DesignComponentInfo(DesignComponentKind.GlobalContainer)]
    [PropertyViewer(false)]
    public class GlobalContainer : DesignComponent
    {
        public GlobalContainer()
        {
            // The constructor turns start and stop off through the base property.
            base.IsStartStoppable = false;
        }

        private List<IComponent> mControls;

        [Browsable(false)]
        [ControlList(true)]
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<IComponent> Controls
        {
            // The list is created on first access, so Controls never returns null. Designer
            // serialization fills it through Content visibility.
            [DebuggerStepThrough]
            get
            {
                if (mControls == null)
                    mControls = new List<IComponent>();

                return mControls;
            }
        }

        [Browsable(false)]
        public override bool IsRunning
        {
            get { return base.IsRunning; }
        }

        [Browsable(false)]
        public override bool IsStartStoppable
        {
            get { return base.IsStartStoppable; }
            set { base.IsStartStoppable = value; }
        }

        [Browsable(false)]
        public override bool StartOnProjectStart
        {
            get { return base.StartOnProjectStart; }
            set { base.StartOnProjectStart = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        public override bool ShouldStartAtRuntime()
        {
            return true;
        }
    }
}
