using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Xml.XPath;
using Microsoft.CSharp;
using Microsoft.Win32;
using RaltaRix;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;

namespace RaltaRix.Controls.XML {
    /// <summary>
    /// An implementation of the XmlSchemaProvider that bases the schema content on a valid XSD document.
    /// </summary>
    [Serializable()]
    public class XsdSchemaProvider : XmlSchemaProvider {

        const string PROVIDER_EXTENSION = "xsd";
        string mSchemaContent;
        ExpandableFilePath mSchemaFilePath = ExpandableFilePath.Empty;
        protected string[] mCleanupFileTypes = new [] { ".cs" };

        /// <summary>
        /// Initializes a new instance of the XsdSchemaProvider class.
        /// </summary>
        public XsdSchemaProvider()
            : base() {
            mSchemaFilePath = ExpandableFilePath.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the XsdSchemaProvider class.
        /// </summary>
        /// <param name="document">The owning XmlDocumentComponent.</param>
        public XsdSchemaProvider(XmlDocumentComponent document)
            : base(document) {
            mSchemaFilePath = ExpandableFilePath.Empty;
        }

        /// <summary>
        /// The XSD file which will be the source of the strongly typed XmlDocumentComponent class generated for the document.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [RefreshProperties(RefreshProperties.All)]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(UITypeEditor))]
        [FileNameDialog("Select XML Schema Definition (xsd) File", "XSD Files (*.xsd)|*.xsd|All Files (*.*)|*.*")]
        [SchemaProviderSource(true)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [ReadOnly(true)]
        public ExpandableFilePath SchemaDocument {
            get { return mSchemaFilePath; }
            // A null value is normalised to Empty, so the backing field never holds null.
            set {

                //Capture what the last value was..
                ExpandableFilePath lastValue = mSchemaFilePath;

                //ensure empty path
                if (value == null)
                    value = ExpandableFilePath.Empty;
                
                // The new value is stored before validation so that the check and the Folder
                // update below work on it. lastValue allows a rollback.
                mSchemaFilePath = value;

                //during design with all the setup in place, ensure that the file exists.. 
                //  else, don't let it go in.
                if (((mDocument != null) && (mDocument.Site != null)) && (mDocument.Site.DesignMode)) {

                    // Empty is always accepted, which clears the selection without touching the
                    // file system.
                    if (value != ExpandableFilePath.Empty && !File.Exists((string)value)) {

                        // The previous path is restored before throwing, so a rejected file leaves
                        // the provider unchanged.
                        mSchemaFilePath = lastValue;

                        throw new FileNotFoundException(string.Format("File: {0} not found.", value));

                    }

                    // Folder is derived from the path only after it has passed the existence
                    // check.
                    mSchemaFilePath.Folder = ExpandableFilePath.GetFolderType(mSchemaFilePath.FilePath);
                }

            }
        }

        public override string SchemaContent {
            get { return mSchemaContent; }
            set { mSchemaContent = value; }
        }

        /// <summary>
        /// This "xsd" is what the type converter upper-cases into "XSD" in the grid summary.
        /// </summary>
        public override string Extension {
            get { return PROVIDER_EXTENSION; }
        }

        /// <summary>
        /// Path reads and writes the same field as SchemaDocument, so the base mPath is not used
        /// here. Unlike SchemaDocument, this setter does no file existence check.
        /// </summary>
        public override string Path {
            get { return mSchemaFilePath.ToString(); }
            set {
                
                // Null becomes the string form of Empty, so the explicit conversion below always
                // receives a string.
                if (value == null)
                    value = (string) ExpandableFilePath.Empty;
                mSchemaFilePath = (ExpandableFilePath) value;

                // As with SchemaDocument, Folder is recomputed only when the owner is sited and in
                // design mode.
                if (((mDocument != null) && (mDocument.Site != null)) && (mDocument.Site.DesignMode)) {

                    mSchemaFilePath.Folder = ExpandableFilePath.GetFolderType(mSchemaFilePath.FilePath);

                }

            }
        }

    }
}
