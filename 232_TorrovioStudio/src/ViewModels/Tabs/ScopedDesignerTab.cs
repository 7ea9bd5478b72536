using System;

namespace Torrovio.Studio.ViewModels.Tabs
{
    /// <summary>
    /// Defines a Scoped designer editor tab.
    /// </summary>
    public class ScopedDesignerTab : DesignerTab
    {

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ScopedDesignerTab"/> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="isReadOnly">The read Only status</param>
        /// <param name="header">The header text</param>
        public ScopedDesignerTab(string fileName, bool isReadOnly, string header)
            : base(fileName, isReadOnly)
        {
            // The header is required; null or empty throws ArgumentNullException after the base
            // has already checked the file name.
            if (string.IsNullOrEmpty(header))
            {
                throw new ArgumentNullException(nameof(header));
            }

            // mHeader is inherited from DesignerTab; this constructor sets it directly from the
            // argument.
            mHeader = header;
        }

        #endregion Constructors
    }
}
