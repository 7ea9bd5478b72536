/*
 * Carries the link string from a link label click to LinkClick event handlers.
 */
using System;

namespace RaltaRix.Adapters.Java
{
    public class LinkClickEventArgs:EventArgs
    {
        private string mLink;

        public LinkClickEventArgs(string link)
        {
            mLink = link;
        }

        public string Link
        {
            get { return mLink; }
        }
    }
}
