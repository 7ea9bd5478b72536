#region using

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

#endregion

namespace RaltaRix.Adapters.Design
{

  /// <summary>
  /// Wraps a <see cref="DesignerVerb"/> to allow it to be used in the designer context menu
  /// </summary>
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public class DesignerVerbMenuItem : MenuItem
  {

    #region Members

    /// <summary>
    /// Kept so that a click can invoke the verb.
    /// </summary>
    private DesignerVerb mVerb;

    #endregion

    #region Constructors

    /// <summary>
    /// See <see cref="DesignerVerbMenuItem"/> class topic for more details
    /// </summary>
    public DesignerVerbMenuItem(DesignerVerb verb)
      : base(verb.Text)
    {

      // Enabled and Visible are copied once here, so later changes to the verb are not reflected.
      this.Enabled = verb.Enabled;
      this.Visible = verb.Visible;
      this.mVerb = verb;

    }

    #endregion

    #region Methods

    protected override void OnClick(EventArgs e)
    {

      // The verb runs before the Click event is raised.
      this.mVerb.Invoke();
      base.OnClick(e);

    }

    #endregion

  }

}
