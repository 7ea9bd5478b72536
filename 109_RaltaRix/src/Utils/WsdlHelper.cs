/*
 * Reads a service's WSDL and lists the operations its bindings declare. Each operation is paired
 * with its documentation. GetExtendedMethodNames fetches the WSDL through WsdlReader, parses it
 * into a ServiceDescription, and maps each operation name to its documentation text.
 * GetMethodNames reuses that result and keeps only the names. Failures are reported through
 * diagnostics and the notification service rather than thrown, so callers get an empty or partial
 * result instead.
 */
namespace RaltaRix.Utils
{
    using RaltaRix.Diagnostics;
    using RaltaRix.Services;
    using System.Collections.Generic;
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.IO;
    using System.Web.Services;
    using System.Web.Services.Description;
    using RaltaRix.Utils;

    public static class WsdlHelper
    {
        /// <summary>
        /// Returns just the keys of the extended lookup; the capacity of 4 is only an initial size
        /// and grows as needed.
        /// </summary>
        public static ICollection<string> GetMethodNames(IServiceProvider serviceProvider, string source, System.Net.WebRequest request)
        {
            var names = GetExtendedMethodNames(serviceProvider, source, request);
            ICollection<string> ret = new List<string>(4);
            foreach (string key in names.Keys) ret.Add(key);
            return ret;
        }

        public static Dictionary<string, string> GetExtendedMethodNames(IServiceProvider serviceProvider, string source, System.Net.WebRequest request)
        {
            if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
            var ret = new Dictionary<string, string>();
            ServiceDescription sd = null; // The sd is the WSDL Service Description
            try
            {
                // get the wsdl for the service
                string wsdl = WsdlReader.GetWsdl(source, request);
                using (StringReader sr = new StringReader(wsdl))
                {
                    XmlTextReader tr = new XmlTextReader(sr);
                    // With no resolver, the reader does not fetch external resources such as DTDs
                    // referenced from the WSDL text.
                    tr.XmlResolver = null;
                    // If the text is not a readable WSDL document, sd stays null and the empty
                    // dictionary is returned.
                    if (ServiceDescription.CanRead(tr)) sd = ServiceDescription.Read(tr);
                    tr.Close();
                }
                if (sd != null)
                {
                    // get the method names
                    // we get all binding operations, and will just use those for
                    // which we can get the port type, because only those bindings
                    // are actually used.
                    foreach (System.Web.Services.Description.Binding binding in sd.Bindings)
                    {
                        foreach (OperationBinding operationBinding in binding.Operations)
                        {
                            // The same operation often appears in several bindings, for example
                            // SOAP and SOAP 1.2, so only its first occurrence is kept.
                            if (!ret.ContainsKey(operationBinding.Name))
                            {
                                // get the method documentation from the port type's operation documentation
                                string documentation = null;
                                if (sd.PortTypes.Count > 0)
                                {
                                    // Only the first port type is searched for matching
                                    // documentation.
                                    foreach (Operation operation in sd.PortTypes[0].Operations)
                                    {
                                        if (operation.Name == operationBinding.Name)
                                        {
                                            documentation = operation.Documentation;
                                            break;
                                        }
                                    }
                                }
                                // Falls back to the binding's own documentation, which may itself
                                // be null or empty.
                                if (string.IsNullOrEmpty(documentation)) documentation = operationBinding.Documentation;
                                ret.Add(operationBinding.Name, documentation);
                            }
                        }
                    }
                    return ret;
                }
            }
            catch (Exception e)
            {
                // Any entries added before the failure stay in ret and are still returned.
                Diagnostic.PublishException(e);
                var notification = serviceProvider.GetService(typeof(INotificationService)) as INotificationService;
                if (notification != null) notification.ShowError(e.Message);
            }
            return ret;
        }
    }
}
