using System;
using System.Reflection;
using System.ComponentModel;
using RaltaRix.TypeManagement;
using RaltaRix.Design;

namespace RaltaRix.Controls.XML {
    /// <summary>
    /// An abstrace base class from which all XmlSchemaProviders derive.  Such an extension, when attached to an XmlDocumentComponent, will
    /// expose support for a strongly typed version of the document, adapted accordingly.
    /// </summary>
    [Serializable()]
    [TypeConverter(typeof(XmlSchemaProviderTypeConverter))]
    public abstract class XmlSchemaProvider {

        /// <summary>
        /// The base Extension returns this placeholder. Derived providers override Extension with
        /// their own value, as XsdSchemaProvider does with "xsd".
        /// </summary>
        const string PROVIDER_EXTENSION = "NA";
        protected const string FILE_TYPE_TEMP = ".tmp";
        /// <summary>
        /// This appends a sequence number to the temp suffix: formatting with 2 gives ".tmp2".
        /// </summary>
        protected const string FILE_TYPE_TEMP_SEQ_FMT = FILE_TYPE_TEMP + "{0}";
        protected XmlDocumentComponent mDocument;
        protected ComponentIdentity mId;
        protected string mPath;
        protected string mSourceCode;
        protected Assembly mAssembly;
        protected string mFileName;
        protected bool mRestartRequired;

        /// <summary>
        /// Initializes a new instance of the XmlSchemaProvider class.
        /// </summary>
        protected XmlSchemaProvider() {
        }

        /// <summary>
        /// Initializes a new instance of the XmlSchemaProvider class.
        /// </summary>
        /// <param name="document">The XmlDocumentComponent owner.</param>
        protected XmlSchemaProvider(XmlDocumentComponent document) {

            // A provider built through this constructor always has an owner and an Id. The
            // parameterless constructor leaves both unset until Document is assigned.
            if (document == null)
                throw new ArgumentNullException("document");

            mDocument = document;
            mId = RaltaRix.Design.ExtendedProperty.GetUniqueId(document);

        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool RestartRequired {
            get { return mRestartRequired; }
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual XmlDocumentComponent Document {
            get { return mDocument; }
            set {
                // Id is recomputed only when the owner actually changes. Setting Document to null
                // keeps the Id of the previous owner.
                if (value != mDocument) {
                    mDocument = value;
                    if (mDocument != null)
                        mId = RaltaRix.Design.ExtendedProperty.GetUniqueId(mDocument);
                }
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual ComponentIdentity Id {
            get { return mId; }
        }

        /// <summary>
        /// When implemented in a derived class, this property will be overriden in order to expose mechanisms by which schema content can be sourced.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public abstract string SchemaContent { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual string Path {
            get { return mPath; }
            set { mPath = value; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual string FileName {
            get {

                // The file name is resolved once and cached. Once it is non-empty it is not
                // recomputed, even if Document later changes. Resolving it requires the document
                // to be sited.
                if (string.IsNullOrEmpty(mFileName) && mDocument != null) {

                    var typeRef = mDocument.Site.GetService(typeof(ITypeReferenceService)) as ITypeReferenceService;
                    // Without the type reference service there is no way to resolve the assembly
                    // file name, so this fails loudly rather than returning null.
                    if (typeRef == null)
                        throw new ServiceNotAvailableException(typeof(ITypeReferenceService));

                    mFileName = typeRef.GetAssemblyFileName(mDocument);

                }

                return mFileName;

            }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual string Extension {
            get { return PROVIDER_EXTENSION; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual Assembly Assembly {
            get { return mAssembly; }
        }

    }
}
