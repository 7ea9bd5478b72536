/*
 * Re-exposes the base visibility, position and size properties of a combo box as get-only members
 * marked ReadOnly, so a property grid shows them as read-only. Each getter returns the base value
 * unchanged.
 */
namespace RaltaRix.Adapters.SAP.Targets
{
    using System.ComponentModel;

    using RaltaRix.Adapters.Virtual.VirtualTargets;

    /// <summary>
    /// Represents an SAP ComboBox.
    /// </summary>
    [Designer("RaltaRix.Adapters.SAP.Design.SapComboBoxDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapComboBoxTarget : VirtualComboBox
    {
        /// <summary>
        /// Gets whether the control is visible.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets whether the control is displayed.")]
        public new bool Visible
        {
            // Declared with new, this hides the base member rather than overriding it. Code
            // holding a VirtualComboBox reference still reaches the base property, including any
            // setter it has.
            get
            {
                return base.Visible;
            }
        }

        /// <summary>
        /// Gets the Top coordinate.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets the distance, in pixels, between the top edge of the control and the top edge of its container's client area.")]
        public new int Top
        {
            // With no setter here, assigning Top through a SapComboBoxTarget reference does not
            // compile, and Left, Width and Height behave the same way.
            get
            {
                return base.Top;
            }
        }

        /// <summary>
        /// Gets the Width coordinate.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets the width of the control.")]
        public new int Width
        {
            get
            {
                return base.Width;
            }
        }

        /// <summary>
        /// Gets the Height coordinate.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets the height of the control.")]
        public new int Height
        {
            get
            {
                return base.Height;
            }
        }

        /// <summary>
        /// Gets the Left coordinate.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets the distance, in pixels, between the left edge of the control and the left edge of its container's client area. ")]
        public new int Left
        {
            get
            {
                return base.Left;
            }
        }

        /// <summary>
        /// Gets the bounding rectangle.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets the size and location of the control including its nonclient elements, in pixels, relative to the parent control.")]
        public new System.Drawing.Rectangle Bounds
        {
            // Bounds is a separate base read, not assembled here from Left, Top, Width and Height.
            get
            {
                return base.Bounds;
            }
        }

        /// <summary>
        /// Gets the Size.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets the height and width of the control.")]
        public new System.Drawing.Size Size
        {
            get
            {
                return base.Size;
            }
        }

        /// <summary>
        /// Gets the Location.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets or sets the coordinates of the upper-left corner of the control relative to the upper-left corner of its container.")]
        public new System.Drawing.Point Location
        {
            // Point, Size and Rectangle are structs, so callers receive copies that cannot move or
            // resize the control.
            get
            {
                return base.Location;
            }
        }
    }
}
