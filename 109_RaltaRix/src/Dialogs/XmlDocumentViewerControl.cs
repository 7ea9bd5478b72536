namespace RaltaRix.Dialogs
{
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Xsl;

    using Diagnostics;

    /// <summary>
    /// Control that will show a formatted version of the input xml.
    /// </summary>
    public class XmlDocumentViewerControl : UserControl
    {
        /// <summary>
        /// The stylesheet must be embedded under the runtime type's namespace plus this name, e.g.
        /// "RaltaRix.Dialogs.defaultss.xslt".
        /// </summary>
        private const string XSL_RESOURCE_NAME = "defaultss.xslt";
        private const string ERROR_OUTPUT = @"<html>Invalid content</html>";

        private string mXmlContent;
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDocumentViewerControl"/> class.
        /// </summary>
        public XmlDocumentViewerControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the string for the parameter in valid xml form.
        /// </summary>
        /// <value>The source for the value of the property.</value>
        public string XmlContent
        {
            get
            {
                return this.mXmlContent;
            }

            set
            {
                // The value is stored before rendering, so the getter returns it even if the
                // transform throws.
                this.mXmlContent = value;
                this.LoadXmlContent(this.mXmlContent);
            }
        }

        private void LoadXmlContent(string xmlContent)
        {
            // Null or empty content leaves whatever the browser already shows.
            if (string.IsNullOrEmpty(xmlContent))
            {
                return;
            }

            // Load the XML 
            TextReader textReader = new StringReader(xmlContent);
            // Malformed XML is not detected here. It throws later, when Transform reads it.
            XmlReader reader = XmlReader.Create(textReader);

            // Get XSL
            string resourceName = this.GetType().Namespace + "." + XSL_RESOURCE_NAME;
            var stream = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "No defaultss.xslt resource available");
                this.webBrowser.DocumentText = ERROR_OUTPUT;
                return;
            }

            XmlReader xslReader = XmlReader.Create(stream);

            XslCompiledTransform transform = new XslCompiledTransform();
            // The stylesheet is loaded and compiled again on every assignment of XmlContent.
            transform.Load(xslReader);

            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            if (writer != null)
            {
                transform.Transform(reader, writer);
                // Setting DocumentText replaces the whole page with the transformed HTML.
                this.webBrowser.DocumentText = sb.ToString();
                return;
            }

            this.webBrowser.DocumentText = ERROR_OUTPUT;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();
            //
            // webBrowser
            //
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(586, 534);
            this.webBrowser.TabIndex = 1;
            //
            // XmlDocumentViewerControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "XmlDocumentViewerControl";
            this.Size = new System.Drawing.Size(586, 534);
            this.ResumeLayout(false);
        }
    }
}
