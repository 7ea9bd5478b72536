/*
 * Defines a serializable toolbox item: the public constructor builds a default item, and the
 * private serialization constructor rebuilds one from stored data.
 */
using System;
using System.Drawing.Design;
using System.Runtime.Serialization;
using RaltaRix.Automation;

namespace RaltaRix.Automation.Design
{
    [Serializable]
    public class ActionToolboxItem : ToolboxItem
    {
        #region Constructors
        public ActionToolboxItem()
          : base()
        {
        }
        #endregion
        #region Private constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionToolboxItem"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        private ActionToolboxItem(SerializationInfo info, StreamingContext context)
          : base()
        {
            // Runs after the base constructor, so the values stored in info replace the defaults
            // that the base constructor set.
            this.Deserialize(info, context);
        }
        #endregion
    }
}
