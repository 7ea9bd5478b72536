/*
 * Defines a Project Explorer folder that groups child components in a lazily created Controls
 * list, which designer serialization fills through Content visibility.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using System.Diagnostics;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Represents a folder within the Project Explorer.
    /// </summary>
    [ToolboxBitmap(typeof(GlobalContainerFolder), "FileUtils.bmp")]
    [DesignerCategory("Code")]
    public class GlobalContainerFolder : Component
    {
        private List<IComponent> mControls;

        [Browsable(false)]
        [ControlList(true)]
        [MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<IComponent> Controls
        {
            // The list is created on first access, so callers never see null, even after Dispose.
            [DebuggerStepThrough]
            get
            {
                if (mControls == null)
                    mControls = new List<IComponent>();

                return mControls;
            }
        }

        /// <summary>
        /// When disposing, this empties and drops the list without disposing the children.
        /// base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mControls != null)
                    mControls.Clear();

                mControls = null;
            }

            base.Dispose(disposing);
        }
    }
}
