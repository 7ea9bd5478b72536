using System.ComponentModel;
using System.Data.Common;
using System.Windows.Forms;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// ComboBox Control that allows automation applicationDesigner to work with dynamic
    /// data sources including Combo Boxes that load / refresh data after losing focus.
    /// </summary>
    /// <seealso cref="RaltaRix.Adapters.Controls.ComboBox" />
    public class ComboBoxDynamic : RaltaRix.Adapters.Controls.ComboBox
    {
        /// <summary>
        /// The DefaultValue attribute and the initializer must stay equal, or designer
        /// serialization treats the default as a change.
        /// </summary>
        [Category("Advanced")]
        [Description("After expanding, maximum number of milliseconds to wait for combo box items to be populated.")]
        [DefaultValue(4000)]
        public int ItemsPopulatedTimeout { get; set; } = 4000;

        [Category("Advanced")]
        [Description("Number of milliseconds to wait for combo box to collapse.")]
        [DefaultValue(200)]
        public int AfterCollapseDelay { get; set; } = 200;


        /// <summary>
        /// Attach to the Combo Box.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Attach(ITarget target)
        {
            // Base attachment runs first. The dynamic settings are pushed only if it succeeded.
            bool success = base.Attach(target);

            if (success)
            {
                // We need to configure the specialized control-specific Dynamic Combo Box.
                IComboBoxDynamicData ctl = target as IComboBoxDynamicData;

                // The attached target must also implement IComboBoxDynamicData. Otherwise this
                // throws after the base attach has already succeeded.
                if (ctl == null) throw new BaseApplicationException("Target does not implement IComboBoxDynamicData.");

                // Copied once at attach time. Changing these properties later does not reach the
                // target until the next Attach.
                ctl.ItemsPopulatedTimeout = ItemsPopulatedTimeout;
                ctl.AfterCollapseDelay = AfterCollapseDelay;

            }

            return success;
        }

        /// <summary>
        /// Gets or sets the Combo Box text. Setting the text will cause the value to be flipped to the 
        /// expanded combo box, search for the item via  text, select the control and then collapse for dynamic 
        /// fill combos.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public override string Text
        {
            get
            {
                // Text is mapped onto item selection, so reads and writes, including SetValue and
                // GetValue, go through SelectedItem rather than free text.
                return SelectedItem;
            }
            set
            {
                SelectedItem = value;
            }
        }
    }
}
