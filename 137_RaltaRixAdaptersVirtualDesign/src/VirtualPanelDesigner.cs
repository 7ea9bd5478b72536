/*
 * Designer for a virtual panel that adds a "Convert to Logical Grid" verb when the panel has child
 * targets and is not already a logical grid. Choosing the verb first checks that the panel's
 * TextBox targets form a complete rows-by-columns grid. After the user confirms, a
 * VirtualLogicalGrid component is created and initialized inside a designer transaction. The old
 * control then leaves its parent's Controls list, its children move into the grid, the grid
 * rematches, and the old component is destroyed. If no grid comes back, Attach is called on the
 * old control again.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Torrovio.RaltaRix.Design;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual.VirtualControls;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using IControl = RaltaRix.Adapters.IControl;
using IXrayHost = RaltaRix.Adapters.Xray.IXrayHost;
using Panel = RaltaRix.Adapters.Controls.Panel;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualPanelDesigner : VirtualControlDesigner
    {
        #region Convert to Logical Grid Constants

        private const string CONVERT_TO_LOGICALGRID_VERB = "Convert to Logical Grid";
        private const string CONVERSION_MESSAGE = "Are you sure you want to convert the control {0} to logical grid?";
        private const string CONVERSION_CAPTION = "Confirm Conversion";

        #endregion

        #region Overidden Methods

        /// <summary>
        /// Gets the control type supported by this designer.
        /// </summary>
        /// <returns>RaltaRix.Adapters.Controls.Panel</returns>
        public override Type GetControlType()
        {
            return typeof (Panel);
        }

        /// <summary>
        /// Adds the verbs.
        /// </summary>
        /// <param name="verbs">The verbs.</param>
        protected override void AddVerbs(IList<DesignerVerb> verbs)
        {
            try
            {
                base.AddVerbs(verbs);
                // A logical grid keeps only the base verbs.
                if (VirtualControl.Control is VirtualLogicalGrid) return;
                // Add child panel specific verbs
                if (VirtualControl.GetTargets().Count > 0)
                {
                    // This will never throw on mouse hover with the rule not applicable exception message
                    verbs.Add(new ExtendedDesignerVerb(CONVERT_TO_LOGICALGRID_VERB, OnConvertToLogicalGrid, false, false));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and published instead of rethrown, so any verbs already
                // added remain.
                Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.ADAPTERS, "VirtualPanelDesigner.AddVerbs: Ignoring the following exception that occurred while adding verbs.");
                Diagnostics.Diagnostic.PublishException(ex);
            }
        }

        #endregion

        #region Private Methods

        private void OnConvertToLogicalGrid(object sender, EventArgs e)
        {
            string failReason;
            // Validation runs before the confirmation prompt. On failure, the reason is shown in a
            // message titled with the verb text, and nothing changes.
            if (!CanBeConvertedToLogicalGrid(VirtualControl, out failReason))
            {
                InterrogationUIService.ShowMessage(failReason, CONVERT_TO_LOGICALGRID_VERB);
            }
            else
            {
                var virtualControl = VirtualControl.Control;
                IControl newLogicalGrid = ConvertToLogicalGrid(virtualControl);
                if (newLogicalGrid != null)
                {
                    // A control with no Parent is owned by the adapter, so the adapter's Controls
                    // list is the one edited. The change notification tells the designer that the
                    // list changed.
                    IComponent parent = (IComponent)virtualControl.Parent ?? virtualControl.Adapter;
                    ControlList controls = virtualControl.Controls;
                    PropertyDescriptor pd = TypeDescriptor.GetProperties(parent)["Controls"];
                    var list = pd.GetValue(parent) as IList;
                    if (list != null) list.Remove(virtualControl);
                    ComponentChangeService.OnComponentChanged(parent, pd, null, null);

                    // Children move into the new grid only after the old control has left its
                    // parent.
                    foreach (IControl control in virtualControl.Controls)
                    {
                        newLogicalGrid.Controls.Add(control);
                    }
                    pd = TypeDescriptor.GetProperties(newLogicalGrid)["Controls"];
                    ComponentChangeService.OnComponentChanged(newLogicalGrid, pd, null, null);
                    var logicalGridContainer = newLogicalGrid as MatchControl;
                    // Rematching runs only when the grid is a MatchControl: its children are
                    // rematched first, then the grid itself.
                    if (logicalGridContainer != null)
                    {
                        logicalGridContainer.RematchChildren(true);
                        logicalGridContainer.Rematch();
                    }

                    // The old component is destroyed last, after its children have moved and both
                    // change notifications have been raised.
                    DesignerHost.DestroyComponent(virtualControl);
                }
                else
                    virtualControl.Attach(VirtualControl);
            }
        }

        /// <summary>
        /// Converts to logical grid.
        /// </summary>
        /// <param name="oldControl">The old control.</param>
        /// <returns></returns>
        private IControl ConvertToLogicalGrid(IControl oldControl)
        {
            // The prompt uses the site name. Answering anything but Yes returns null before any
            // component is created.
            string message = string.Format(CONVERSION_MESSAGE, oldControl.Site.Name);
            if (InterrogationUIService.ShowMessage(message, CONVERSION_CAPTION,
                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {

                // Create the new logical grid
                IControl newPanel = (IControl)DesignerHost.CreateComponent(typeof(VirtualLogicalGrid));

                // The old control is detached before the transaction starts. When null is
                // returned, the caller calls Attach on it again.
                oldControl.Detach();
                DesignerTransaction trans = null;

                // If starting the transaction, initializing or the screenshot throws, the
                // transaction is cancelled and set to null so that finally cannot commit it. The
                // new component is destroyed and null is returned. On success, finally commits the
                // transaction.
                try
                {
                    trans = DesignerHost.CreateTransaction(string.Format("Convert {0} to logical grid", oldControl.Name));

                    InitializeControl(newPanel);
                    CaptureScreenShot(newPanel);
                }
                catch (Exception ex)
                {
                    if (trans != null)
                    {
                        trans.Cancel();
                        trans = null;
                    }
                    DesignerHost.DestroyComponent(newPanel);

                    Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.ADAPTERS,
                        "VirtualPanelDesigner.ConvertToLogicalGrid: Exception occured while converting the control {0} to logical grid",
                        oldControl.Name);
                    Diagnostics.Diagnostic.PublishException(ex);

                    return null;
                }
                finally
                {
                    if (trans != null)
                        trans.Commit();
                }

                return newPanel;
            }
            return null;
        }

        /// <summary>
        /// Determines whether this control can be converted to logical grid.
        /// </summary>
        /// <param name="virtualControl">The virtual control.</param>
        /// <param name="failReason">The fail reason.</param>
        /// <returns>
        ///   <c>true</c> if this instance is it can be converted to logical grid; otherwise, <c>false</c>.
        /// </returns>
        private bool CanBeConvertedToLogicalGrid(VirtualControl virtualControl, out string failReason)
        {
            // Only targets that are both ITextBoxTarget and IControlTarget count. With zero or one
            // such box, the check fails with a reason that is also traced.
            failReason = null;
            List<ITarget> virtualTargets = virtualControl.GetTargets();

            List<IControlTarget> textBoxTargets = new List<IControlTarget>();

            foreach (ITarget virtualTarget in virtualTargets)
            {
                if (virtualTarget is ITextBoxTarget)
                {
                    IControlTarget targ = virtualTarget as IControlTarget;
                    if (targ != null)
                        textBoxTargets.Add(targ);
                }
            }

            if (textBoxTargets.Count == 0)
            {
                failReason = string.Format("The Control \"{0}\" can not be converted to Logical Grid as it does not contain TextBox controls.", virtualControl.Name);
                Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.ADAPTERS,
                    failReason);
                return false;
            }
            else if (textBoxTargets.Count == 1)
            {
                failReason = string.Format("The Control \"{0}\" can not be converted to Logical Grid as it has only one TextBox control.", virtualControl.Name);
                Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.ADAPTERS,
                    failReason);
                return false;
            }

            // Sorting by Y and then by X puts the boxes in row order, so neighbours in the list
            // are left-right neighbours within a row, as RemoveOverlappedControls expects.
            textBoxTargets = textBoxTargets.OrderBy(x => x.Bounds.Y).ThenBy(y => y.Bounds.X).ToList();

            RemoveOverlappedControls(ref textBoxTargets);
            
            // The number of distinct X values times the number of distinct Y values must equal the
            // box count. For example, X values 10 and 50 with Y values 5, 30 and 60 give 2×3=6, so
            // six boxes pass and five boxes with one gap fail.
            int numBoundsOfCTRLY = textBoxTargets.Select(ctrl => ctrl.Bounds.X).Distinct().Count();
            int numBoundsOfCTRLX = textBoxTargets.Select(ctrl => ctrl.Bounds.Y).Distinct().Count();

            if (numBoundsOfCTRLX * numBoundsOfCTRLY != textBoxTargets.Count)
            {
                failReason = string.Format("The Control \"{0}\" can not be converted to Logical Grid as the child Textbox controls are not arranged in proper X and Y bounds.", virtualControl.Name);
                Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.ADAPTERS,
                    failReason);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets to null every entry whose bounds intersect those of the entry just before it, then
        /// removes the nulls. An entry that follows a nulled one is not compared, so in a run of
        /// three overlapping boxes the first and third remain. Exceptions are published and not
        /// rethrown.
        /// </summary>
        private void RemoveOverlappedControls(ref List<IControlTarget> controls)
        {
            try
            {
                var numBoundsOfY = controls.Select(ctrl => ctrl.Bounds.Y).Distinct().Count();
                var numBoundsOfX = controls.Select(ctrl => ctrl.Bounds.X).Distinct().Count();

                for (int i = 1; i < controls.Count; i++)
                {
                    if (controls[i - 1] != null)
                    {
                        if (controls[i].Bounds.IntersectsWith(controls[i - 1].Bounds))
                        {
                            controls[i] = null;
                        }
                    }
                }


                controls.RemoveAll(ctrl => ctrl == null);
            }
            catch (Exception e)
            {
                Diagnostics.Diagnostic.PublishException((e));
            }

        }

        #endregion
    }
}
