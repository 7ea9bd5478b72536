/*
 * Groups a request handle with the verb, URL, server, version and header strings and a body byte
 * array.
 */
using System;

namespace RaltaRix.Adapters.Windows
{
    public struct WininnetHttpOpenData
    {
        public IntPtr hRequest;
        public string Verb;
        public string Url;
        public string Server;
        public string Version;
        public string Header;
        public byte[] Body;
    }
}
