/*
 * Shows XML text in a resizable tool window that holds one viewer control filling the form, and
 * passes that control any XML string given to the constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Controls.XML;

public class XmlDocumentViewer : Form
{
    private System.ComponentModel.IContainer components;
    private RaltaRix.Dialogs.XmlDocumentViewerControl xmlDocumentViewerControl1;

    public XmlDocumentViewer()
    {
        InitializeComponent();
    }

    public XmlDocumentViewer(string xmlContent)
        : this()
    {
        // The call to this() runs InitializeComponent first, so the control already exists here,
        // and this value replaces the null set by the designer code.
        this.xmlDocumentViewerControl1.XmlContent = xmlContent;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            xmlDocumentViewerControl1 = new RaltaRix.Dialogs.XmlDocumentViewerControl();
            SuspendLayout();
            // 
            // xmlDocumentViewerControl1
            // 
            xmlDocumentViewerControl1.Dock = DockStyle.Fill;
            xmlDocumentViewerControl1.Location = new Point(0, 0);
            xmlDocumentViewerControl1.Name = "xmlDocumentViewerControl1";
            xmlDocumentViewerControl1.Size = new Size(659, 498);
            xmlDocumentViewerControl1.TabIndex = 0;
            xmlDocumentViewerControl1.XmlContent = null;
            // 
            // XmlDocumentViewer
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(659, 498);
            Controls.Add(xmlDocumentViewerControl1);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "XmlDocumentViewer";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "XML Document Viewer";
            ResumeLayout(false);
    }
    #endregion
}
