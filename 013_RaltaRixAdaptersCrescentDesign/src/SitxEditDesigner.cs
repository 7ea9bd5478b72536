/*
 * Gives design-time support for a SitxEditTarget component, kept as a virtual control that backs
 * properties, methods and events while the designer reports TextBox as its control type.
 * Initialize stores the target, and CreateUniqueName later reads its Name and Text to build a
 * unique control name, so Initialize must succeed first.
 */
using System;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Crescent;
using RaltaRix.Adapters.Crescent.Targets;
using RaltaRix.Adapters.Windows.Design;
using System.ComponentModel;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Crescent.Design
{
    /// <summary>
    /// Inspector only control and RecordLayout editor design time support.
    /// </summary>
    public class SitxEditDesigner : WindowDesigner
    {

        #region Private Fields

        /// <summary>
        /// Set only by Initialize; null until then, or after Initialize is given a component that
        /// is not a SitxEditTarget.
        /// </summary>
        SitxEditTarget mVirtualControl;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the type of this control
        /// </summary>
        /// <returns>The type of this control</returns>
        public override Type GetControlType()
        {
            return typeof(TextBox);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the virtual control used by this designer to provide properties, methods and events.
        /// This control is never exposed in the UI.
        /// </summary>
        public SitxEditTarget VirtualControl
        {
            // Returns null until Initialize has accepted a SitxEditTarget.
            get { return mVirtualControl; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Provides the AFC with the logic used to create a unique name for controls in the recordLayout.
        /// </summary>
        /// <returns>A unique name for this control</returns>               
        protected override string CreateUniqueName()
        {
            // Name is tried before Text; for example, an empty Name with Text "Amount" yields
            // CreateUniqueName("Amount"). If Initialize has not set the target, this line throws
            // NullReferenceException.
            string controlName = VirtualControl.Name;
            if (!String.IsNullOrEmpty(controlName))
                return CreateUniqueName(controlName);

            string controlText = VirtualControl.Text;
            if (!String.IsNullOrEmpty(controlText))
                return CreateUniqueName(VirtualControl.Text);

            // Reached only when both Name and Text are null or empty.
            return base.CreateUniqueName();
        }

        #endregion

        #region Public  Methods

        /// <summary>
        /// Sets up the designer with an associated component.
        /// <remarks>The component passed to this method should be the same type as the type which is passed to GetType - either
        /// a Control or a Target type.  If you override this method be sure to change your GetType() method accordingly.
        /// </remarks>
        /// </summary>
        /// <param name="component">The component to set the designer up with.</param>
        /// <exception cref="Torrovio.Exceptions.BaseApplicationException"></exception>
        public override void Initialize(IComponent component)
        {
            // The as cast gives null for both a null component and one of another type, so both
            // cases throw below.
            mVirtualControl = component as SitxEditTarget;
            if (mVirtualControl == null)
                throw new BaseApplicationException("Component is not a SitxEditTarget control.");
            // The base designer is set up only after the type check passes.
            base.Initialize(component);
        }
        #endregion
    }
}
