/*
 * Traces the two browser extension versions that arrive as one semicolon-separated string, logging
 * an error instead when the string is too long or does not split into two parts.
 */
using System;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;
using Newtonsoft.Json;

namespace RaltaRix.Adapters.Web.WebBase
{
    public static class BrowserExtensionHelper
    {
        private const string CLASS_NAME = nameof(BrowserExtensionHelper);
        
        public static void LogVersion(string extensionVersion)
        {
            string method = $"{CLASS_NAME}.{nameof(LogVersion)}";
            // Strings over 65 characters are rejected before any splitting.
            if ( extensionVersion.Length > 65 )
            {
                Diagnostic.TraceError(TraceCategory.WEB, $"{method}: Invalid versions string of length {extensionVersion.Length}. Exceeds max length of 65.");
                return;
            }

            // The limit of 2 splits only at the first semicolon: 1.2;3.4 logs background 1.2 and
            // document 3.4, while 1.2;3.4;5 keeps 3.4;5 as the document version. A string with no
            // semicolon yields one part and is rejected.
            var versions = extensionVersion.Split(new [] { ';' }, 2);

            if ( versions.Length != 2 )
            {
                Diagnostic.TraceError(TraceCategory.WEB, $"{method}: Invalid versions string. Expected 2 versions but received {versions.Length}, \"{extensionVersion}\". Unable to log versions.");
                return;
            }

            Diagnostic.TraceInfo(TraceCategory.WEB, $"{method}: Extension versions. Background script = {versions[0]}, Document = {versions[1]}");

        }
    }
}
