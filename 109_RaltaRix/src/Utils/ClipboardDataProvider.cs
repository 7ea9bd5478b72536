using RaltaRix.Utils;

namespace RaltaRix.Debug
{
    /// <summary>
    /// Supplies data of a view for the clipboard in one of the formats it supports.
    /// </summary>
    public abstract class ClipboardDataProvider
    {
        protected ClipboardFormat mClipboardFormat = ClipboardFormat.Undefined;
        protected string mClipboardFormatDelimiter = string.Empty;

        /// <summary>
        /// The formats this provider can produce.
        /// </summary>
        public abstract ClipboardFormat SupportedFormats { get; }

        /// <summary>
        /// The format <see cref="GetData"/> produces; a delimited text format also sets its delimiter
        /// (tab or comma).
        /// </summary>
        public ClipboardFormat ClipboardFormat
        {
            get { return mClipboardFormat; }
            set
            {
                mClipboardFormat = value;
                switch (value)
                {
                    case ClipboardFormat.ASCIITabDelimited:
                        mClipboardFormatDelimiter = "\t";
                        break;
                    case ClipboardFormat.ASCIICommaDelimited:
                        mClipboardFormatDelimiter = ",";
                        break;
                    default:
                        mClipboardFormatDelimiter = string.Empty;
                        break;
                }
            }
        }

        /// <summary>
        /// The data in the current <see cref="ClipboardFormat"/>.
        /// </summary>
        public abstract object GetData();
    }
}
