/*
 * Provides an up-down target that exposes an integer value and its range through an IVirtualUpDown
 * proxy. Every property reads or writes through the proxy with the control's object id, and
 * nothing is cached. The string Value is derived from the integer value.
 */
namespace RaltaRix.Adapters.Virtual.VirtualTargets;

#region Using Directives

using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
#endregion

[ToolboxBitmap(typeof(NumericUpDown))]
[Designer("RaltaRix.Adapters.Virtual.Design.VirtualUpDownDesigner,RaltaRix.Adapters.Virtual.Design",
    "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class VirtualUpDown : VirtualControl, IUpDownTarget
{
    private IVirtualUpDown mVirtualUpDown;

    public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
    {
        // The explicit cast throws if the object found is not an IVirtualUpDown. Until Initialize
        // runs, every property would dereference a null proxy.
        this.mVirtualUpDown = (IVirtualUpDown)VirtualControl.GetIVirtualControl(virtualControls);
        base.Initialize(uri, virtualControls, container);
    }

    public override string Value
    {
        get
        {
            // Value is formatted in the current culture, for example -5 becomes "-5".
            return this.ValueAsInt.ToString();
        }
    }

    /// <summary>
    /// Gets the maximum value for this control.
    /// </summary>
    [Description("Gets the maximum value for this up-down control.")]
    public int Maximum
    {
        get
        {
            return this.mVirtualUpDown.GetMaximum(ref this.mObjectId);
        }
    }
    /// <summary>
    /// Gets the minimum value for this control.
    /// </summary>
    [Description("Gets the minimum value for this up-down control.")]
    public int Minimum
    {
        get
        {
            return this.mVirtualUpDown.GetMinimum(ref this.mObjectId);
        }
    }
    /// <summary>
    /// Gets or sets the value of this control.
    /// </summary>
    [Description("Gets or sets the value assigned to this up-down control.")]
    public int ValueAsInt
    {
        set
        {
            // The value is sent without checking it against Minimum or Maximum; out-of-range
            // handling is left to the proxy.
            this.mVirtualUpDown.SetValue(ref this.mObjectId, value);
        }

        get
        {
            return this.mVirtualUpDown.GetValue(ref this.mObjectId);
        }
    }
}
