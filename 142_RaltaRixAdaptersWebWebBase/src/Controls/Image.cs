using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Encapsulates an image of an HTML web page.
    /// </summary>
    /// <example>
    /// C# sample code that shows using Image:
    /// <code lang="C#">
    /// // Set the ImageButton source on to a new Login0.gif 
    /// button.Source = "file://c:\programs files\mydir\mynew.gif";
    /// // Refresh the gif that came from the server
    /// button.Refresh();
    /// </code>
    /// </example>
    [ToolboxBitmap(typeof(Image), "Image.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class Image : WebControl, RaltaRix.ApplicationFramework.AssistedSignOn.ICredentialButton
    {
        protected override System.Type GetAllowedTargetType()
        {
            // Only image element targets can bind here. ImageButton, by contrast, binds to input
            // targets.
            return typeof(IHtmlImageElementTarget);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        protected IHtmlImageElementTarget ImageElement
        {
            get
            {
                // Yields null when the attached element is not an image target. Each member calls
                // VerifyElement before using it.
                return Element as IHtmlImageElementTarget;
            }
        }

        /// <summary>
        /// Gets or sets the URL of the source for the image to display in the browser.
        /// </summary>
        /// <value>String URL of the image source.</value>
        /// <example>
        /// Sets the source to a local file:
        /// <code lang="c#">
        /// myButton.Source = "file://c:\\programs files\\mydir\\mynew.gif";
        /// </code>
        /// </example>
        /// <example>
        /// Sets the source to a location on the internet.
        /// <code lang="c#">
        /// myButton.Source = "http://www.mycompany.com/images/button/new.gif";
        /// </code>
        /// </example>
        /// <example>
        /// Sets the source to a site on the local machine.
        /// <code lang="c#">
        /// myButton.Source = "http://localhost/button/new.gif";
        /// </code>
        /// </example>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public string Source
        {
            get
            {
                VerifyElement();
                // The element stores Source as a Uri. The getter returns its string form, so the
                // text may differ from the string that was assigned.
                return ImageElement.Source.ToString();
            }
            set
            {
                VerifyElement();
                ImageElement.Source = new System.Uri(value);
            }
        }

        /// <summary>
        ///  Get or set the alternate text for the image.
        /// </summary>
        /// <value>The alternated text.</value>
        /// <example>
        /// C# sample code that shows how to use AlternateText:
        /// <code lang="C#">
        /// bool = myButton.AlternateText = "Submit";
        /// </code>
        /// </example>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public string AlternateText
        {
            get
            {
                VerifyElement();
                return ImageElement.AlternateText;
            }
            set
            {
                VerifyElement();
                ImageElement.AlternateText = value;
            }
        }

        /// <summary>
        ///  Get or set the width of the image.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public override int Width
        {
            get
            {
                VerifyElement();
                // Overrides the base Width, so the size is read from and written to the image
                // element rather than the control's own bounds.
                return ImageElement.Width;
            }
            set
            {
                VerifyElement();
                // No range check here; the image target decides how zero or negative sizes are
                // handled.
                ImageElement.Width = value;
            }
        }

        /// <summary>
        ///  Get or set the height of the image.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public override int Height
        {
            get
            {
                VerifyElement();
                // Height follows the same rule as Width: it goes to the image element with no
                // validation in this class.
                return ImageElement.Height;
            }
            set
            {
                VerifyElement();
                ImageElement.Height = value;
            }
        }

        /// <summary>
        ///  Get or set the alignment of the image.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Recommended)]
        public ImageAlignment Alignment
        {
            get
            {
                VerifyElement();
                return ImageElement.Alignment;
            }
            set
            {
                VerifyElement();
                // Passed straight to the element; the ImageAlignment value is not checked here.
                ImageElement.Alignment = value;
            }
        }

        /// <summary>
        ///  Get or set the NAME attribute of the HTML image tag.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public string HtmlName
        {
            get
            {
                VerifyElement();
                // This is the image tag's NAME attribute, not the control's own designer name.
                return ImageElement.Name;
            }
            set
            {
                VerifyElement();
                ImageElement.Name = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Recommended)]
        public int HorizontalSpace
        {
            get
            {
                VerifyElement();
                // Horizontal spacing goes straight through to the element, with no range check in
                // this class.
                return ImageElement.HorizontalSpace;
            }
            set
            {
                VerifyElement();
                ImageElement.HorizontalSpace = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Recommended)]
        public int VerticalSpace
        {
            get
            {
                VerifyElement();
                // Vertical spacing goes straight through as well; negative values reach the target
                // unchanged.
                return ImageElement.VerticalSpace;
            }
            set
            {
                VerifyElement();
                ImageElement.VerticalSpace = value;
            }
        }
    }
}
