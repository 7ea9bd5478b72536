using System;

namespace RaltaRix.Adapters.DotNet.WindowsForms
{
    /// <summary>
    /// Provides data for the link click event.
    /// </summary>
    public class LinkClickEventArgs : EventArgs
    {
        private String mLink;
        /// <summary>Constructs a new instance.</summary>
        /// <param name="link">The link that was clicked.</param>
        public LinkClickEventArgs(String link)
        {
            mLink = link;
        }

        /// <summary>Gets the link.</summary>
        public String Link
        {
            get
            {
                return mLink;
            }
        }
    }
}//Namespace
