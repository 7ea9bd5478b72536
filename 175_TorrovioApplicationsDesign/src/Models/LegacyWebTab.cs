/*
 * Defines the web controls designer tab, which takes its title from the web controls tab constant
 * and always defers its setup until it is the active tab.
 */
using RaltaRix.Adapters;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Designer tab intended to have attributes related to adapter
    /// </summary>
    public class LegacyWebTab : BaseDesignerTab
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LegacyWebTab()
        {
            // The title comes from TabConsts.WEB_CONTROLS_TAB, so changing that constant renames
            // this tab.
            this.Header = TabConsts.WEB_CONTROLS_TAB;
        }

        /// <summary>
        /// Gets a value that indicates whether to delay initialization of the tab (synchronously) until it is the active tab, or initialize immediately
        /// </summary>
        public override bool DelayedInitialization
        {
            get
            {
                // This is fixed at true because the property has no setter; a subclass would have
                // to override it again to change it.
                return true;
            }
        }
    }
}
