/*
 * Event data that carries a single query string, set once in the constructor and read-only
 * afterward.
 */
using System;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    public class SearchEventArgs : EventArgs
    {
        public string Query { get; }

        public SearchEventArgs(string query)
        {
            this.Query = query;
        }
    }
}
