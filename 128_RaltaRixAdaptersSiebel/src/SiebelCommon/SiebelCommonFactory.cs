/*
 * Wraps HTML object elements that host particular COM controls in Siebel-specific targets, and
 * supplies the translator file the virtual framework injects. When a target of type HtmlElement is
 * being built, CreateTarget looks at the default target. If that target carries a COM object, it
 * reads the object's type-info name and, on an exact match, builds a Siebel control, list or
 * navigation element from the container. The replacement is initialized with the default target's
 * adapter, process, browser, document and native object, plus the COM object. The injection list
 * is built lazily and cached in one field.
 */
using System;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Interop;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Siebel.SiebelCommon
{
    /// <summary>
    /// The second argument is matched as a regular expression, per TextMatchMode.Regex; the last
    /// two arguments repeat the 32- and 64-bit translator names held in the constants below.
    /// </summary>
    [TargetFactory("Siebel 7.7, 7.8, 8.0 Factory", @"siebelax_hi_client_.*\.dll", TextMatchMode.Regex,"RaltaRix.Translators.Siebel.SiebelCommon.x32.dll","RaltaRix.Translators.Siebel.SiebelCommon.x64.dll")]
    public class SiebelCommonFactory : BaseVirtualTargetFactory
    {
        #region Constants
        /// <summary>
        /// Only this architecture-neutral name is put into the injection list built in
        /// VirtualTranslatorFilesToInject.
        /// </summary>
        private const string SIEBEL_TRANSLATOR = @"RaltaRix.Translators.Siebel.SiebelCommon.dll";
        private const string SIEBEL_TRANSLATOR_32 = @"RaltaRix.Translators.Siebel.SiebelCommon.x32.dll";
        private const string SIEBEL_TRANSLATOR_64 = @"RaltaRix.Translators.Siebel.SiebelCommon.x64.dll";
        #endregion




        #region ITargetFactory Members

        /// <summary>
        /// Allows modification of the default ITarget when it is IpcCreated.
        /// </summary>
        /// <param name="targetType">The type of the target to be created.</param>
        /// <param name="defaultTarget">The default target that would be created.</param>
        public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
        {
            //overriding the creation of the nested targets in the HtmlDocument
            if (targetType == typeof(HtmlElement))
            {
                // The as cast yields null for any default target that is not an object element, so
                // such targets fall through to the null return.
                HtmlObjectElement hoel = defaultTarget as HtmlObjectElement;
                if (hoel != null)
                {
                    object com = hoel.Object;
                    if (com != null)
                    {
                        // With no type info, the name cannot be read, so no Siebel wrapper is
                        // made.
                        ITypeInfo typeInfo = TypeLibraryImporter.GetTypeInfoForObject(com);
                        if (typeInfo != null)
                        {                             
                            string name = Marshal.GetTypeInfoName(typeInfo);
                            // Exact, case-sensitive comparison against the type-info name; the
                            // first matching branch returns, so at most one wrapper is created.
                            if (name == "SSJGenCtrl")
                            {
                                SiebelControlElement hoeo = (SiebelControlElement)TargetContainer.CreateTarget(typeof(SiebelControlElement));
                                // The container result is cast directly, so it must produce this
                                // type; the server is cast with as and is null when it is not a
                                // virtual container.
                                hoeo.Initialize(hoel.Adapter, hoel.Process, hoel.InternetExplorerServer as InternetExplorerServerVirtualContainer, hoel.Browser, hoel.Document, hoel.NativeObject, com);
                                return hoeo;
                            }
                            if (name == "SSJannaList")
                            {
                                SiebelListElement hoeo =  (SiebelListElement)TargetContainer.CreateTarget(typeof(SiebelListElement));
                                hoeo.Initialize(hoel.Adapter, hoel.Process, hoel.InternetExplorerServer as InternetExplorerServerVirtualContainer, hoel.Browser, hoel.Document, hoel.NativeObject, com);
                                return hoeo;
                            }
                            if (name == "ISSNavCtrl")
                            {
                                SiebelNavElement hoeo =  (SiebelNavElement)TargetContainer.CreateTarget(typeof(SiebelNavElement));
                                hoeo.Initialize(hoel.Adapter, hoel.Process, hoel.InternetExplorerServer as InternetExplorerServerVirtualContainer, hoel.Browser, hoel.Document, hoel.NativeObject, com);
                                return hoeo;
                            }
                        }
                    }
                }
            }
            // Reached for every non-matching case: wrong target type, no COM object, no type info,
            // or an unknown name.
            return null;
        }
        /// <summary>
        /// Gets a list of the translators AdScript files to inject
        /// </summary>
        override protected FileToInject[] VirtualTranslatorFilesToInject
        {
            get
            {
                // Built on the first read; later reads return the same cached array.
                if (mFilesToInject == null)
                {
                    mFilesToInject = new FileToInject[] { new FileToInject(SiebelCommonFactory.SIEBEL_TRANSLATOR,true) };
                }
                return mFilesToInject;
            }
        }

        private FileToInject[] mFilesToInject;

        #endregion
    }
}
