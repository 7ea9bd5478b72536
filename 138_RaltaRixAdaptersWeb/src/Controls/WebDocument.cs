/*
 * WebDocument binds to an InternetExplorerServer target and exposes the HTML document that server
 * holds. The InternetExplorerServer property casts Target, and HtmlDocument reads that server's
 * Document; both yield null when there is no target or the target is another type. VerifyDocument
 * waits for creation and then either returns that document or throws, so members that need the
 * document should go through it. AttachControls runs when the container finds its control. It
 * registers the document with the site's IHtmlMatchingService, then hands only virtual-container
 * targets to the base attach logic.
 */
namespace RaltaRix.Adapters.Web.Controls;

using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

// Supports DocObjects in the NewGen architecture.
/// <summary>
/// Represents the WebDocument control, which is used to automate HTML documents. It provides functionality for interacting with elements within an HTML document, such as hyperlinks, buttons, and text fields.
/// </summary>
/// <remarks>
/// The WebDocument control is used to automate the content of HTML documents. It provides properties and methods for accessing and manipulating elements within the HTML document, such as hyperlinks, buttons, and text fields. The control also supports event handling for document events, such as the DocumentComplete (OnLoaded) event. By default, the WebDocument control automatically attempts to find the first document within an InternetExplorerServer object if it is the matched container. This can be changed using the SetTarget method.
/// Once the desired target is verified, the inherited Target property is updated with this object, and the ControlFound event is fired. The WebDocument control can also respond to window messages or match criteria to establish verification with an HTML document.
/// The WebDocument control supports the same match criteria as the WebBrowser control, including ClassName, InstanceOnly, MatchElementContents, MatchElementsByIndex, Name, NameType, RecurseChildWindows, Timeout, Title, TreatAsInvalidTarget, Url, UrlFullWindowMatch, UrlIndex, UrlSearch, Value, ValueRegEx, Visible, and WindowHandle. It does not support certain match criteria, such as ContentMatchCaseSensitive, ContentMatchFullString, ContentMatchInstance, ContentMatchRegEx, Href, Instance, MatchExistential, MatchIndex, MatchType, MatchValue, Name2, Name2Type, NoNameRequired, Rectangle, Text, TextMatchType, and UserMatchString.
/// The WebDocument control is particularly useful for automating interactions with HTML documents, as it allows access to the document content based on the match criteria. By using the match criteria, you can precisely identify and interact with specific elements within the HTML document, such as hyperlinks, buttons, and text fields.
/// </remarks>
[DesignerCategory("Code")]
[ToolboxItem(false)]
[ToolboxBitmap(typeof(WebBrowser), "WebBrowser.bmp")]
public class WebDocument : MatchControl
{

   /// <summary>
   /// A document supports automating the HTML of a document. The target container is expected to be an
   /// Adapters.Web.InternetExplorerServer object with the Document property supporting an IHTMLDocument3 interface.
   /// All subsequent methods onto the WebDocument class will be providing the automation support for the HTML itself.
   /// In addition, events are provided to support the document itself being the source (OnLoaded). This method
   /// exists on other controls (and the WebDocument) for the OnLoaded event.
   /// </summary>

   #region Construction

   #endregion

   /// <summary>
   /// Gets the Internet Explorer Server object that owns the target COM component.
   /// </summary>
   /// <value>The Internet Explorer Server object that owns the target COM component.</value>
   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [MemberVisibility(MemberVisibilityLevel.Framework)]
   protected InternetExplorerServer InternetExplorerServer => Target as InternetExplorerServer;

   /// <summary>
   /// Gets the Html document object that owns the target COM component.
   /// </summary>
   /// <value>The Html Document object that owns the target COM component.</value>
   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [MemberVisibility(MemberVisibilityLevel.Framework)]
   protected HtmlDocument HtmlDocument => InternetExplorerServer == null ? null : this.InternetExplorerServer.Document;

   /// <summary>
   /// Gets the allowed target type.
   /// </summary>
   /// <returns>The allowed target type.</returns>
   protected override Type GetAllowedTargetType()
   {
      // This must agree with the type the InternetExplorerServer property casts Target to. If only
      // one of them changes, the cast fails for every accepted target and HtmlDocument stays null.
      return typeof(InternetExplorerServer);
   }

   /// <summary>
   /// Verifies that a document object is available.
   /// </summary>
   /// <returns>The HtmlDocument object that owns the document.</returns>
   /// <remarks>
   /// <para>
   /// The method calls the WaitForCreate method to ensure the control has been created.
   /// </para>
   /// <para>
   /// If a document object is already associated with the HtmlElement object, it is returned.
   /// </para>
   /// <para>
   /// If no document object is associated, an exception is thrown.
   /// </para>
   /// </remarks>
   /// <exception cref="ControlNotCreatedException">Thrown when the control has not been created.</exception>
   [MemberVisibility(MemberVisibilityLevel.Framework)]
   protected virtual HtmlDocument VerifyDocument()
   {
      // WaitForCreate runs first, and HtmlDocument is read only when it returns true. A created
      // control whose server has no document still throws, so callers never receive null from this
      // method.
      if (this.WaitForCreate() == false || this.HtmlDocument == null)
      {
         // If the method is not created, it is because the target could not be found for this container.
         throw new ControlNotCreatedException(this);
      }
      // HtmlDocument is evaluated again here rather than kept from the check. The return therefore
      // reads the server's Document property a second time.
      return this.HtmlDocument;
   }

   /// <summary>
   /// Attach the specified control to the target.
   /// </summary>
   /// <param name="target">The target entity to attach the control to.</param>
   /// <remarks>
   /// <para>
   /// This method is called whenever the container finds its control.
   /// It provides an opportunity for the container to perform any additional processing to attach a found
   /// control to the container.
   /// </para>
   /// </remarks>
   protected override void AttachControls(ITarget target)
   {
      // Consider the test for ControlObject != null to be a no match on documents inside iFrames with a match all IFRAME container
      if (this.HtmlDocument != null)
      {
         // The html match service supports attaching this document to the html matching service so that any subsequent URL calls
         // prefix this document natively (windows inside windows report directily into the top level XML
         IHtmlMatchingService matchService =
          this.InternetExplorerServer.Site.GetService(typeof(IHtmlMatchingService)) as IHtmlMatchingService;
         // The service is looked up on the server's Site on every attach that has a document. A
         // missing service ends the attach with an exception instead of skipping registration, so
         // the base attach below is not reached either.
         if (matchService == null)
         {
            throw new ServiceNotAvailableException(typeof(IHtmlMatchingService));
         }
         // MatchDocument runs before the base attach below, so anything base.AttachControls does
         // happens after this document has been handed to the matching service.
         matchService.MatchDocument(this.HtmlDocument);
      }
      // don't bother with all IFrames
      if (target.GetType() == typeof(InternetExplorerServerVirtualContainer))
      {
         // The comparison is on the exact runtime type, so subclasses of
         // InternetExplorerServerVirtualContainer do not reach the base attach. Every other
         // target, including a plain InternetExplorerServer, stops after document registration.
         // When HtmlDocument is null, such targets get no attach work at all.
         base.AttachControls(target);
      }
   }

   /// <summary>
   /// Sends the specified keystrokes to the web document control.
   /// </summary>
   /// <param name="keys">The keys to be sent.</param>
   /// <param name="focus">A boolean value indicating whether to focus on the control before sending the keys.</param>
   [MemberVisibility(MemberVisibilityLevel.Automation)]
   public virtual void SendKeys([Sensitive] string keys, bool focus)
   {
      // Keys go to the verified target through IControlTarget, not through the HTML document.
      // VerifyDocument is never called here, so this path does not need a document to be loaded.
      IControlTarget control = this.VerifyTarget() as IControlTarget;
      control.SendKeys(keys, focus);
   }

}
