/*
 * WebEmbed binds to an HtmlEmbedElement target and reports the embed's name and src attributes.
 * RegisterEvents and UnregisterEvents hook the element's EmbedWindowFound event. When that event
 * fires, the control runs AttachControls again with its current Target, so attaching can repeat
 * once the embed's window appears. Both getters call VerifyElement before reading through the
 * EmbedElement cast.
 */
namespace RaltaRix.Adapters.Web.Controls;

using RaltaRix.TypeManagement;
using System;
using System.ComponentModel;

/// <summary>
/// Represents an embedded object within a web object.
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class WebEmbed : WebControl
{

   /// <summary>
   /// An embed represents an IHTMLEmbed element. This embedded object controls contain information
   /// about the embedded item.  The embed element is a way to reference an item in a window. In
   /// other words, an embed can be a window handle for which you verify and call its methods.
   /// The embed element can reference a window by starting the embed with hwnd:0x123456, whrere
   /// 0x123456 is the actual window handle (passed as a 32 or 64 bit value depending on the architecture).
   /// This value can then be used to perform operations on the target.  Windowless activation is not
   /// currently supported.
   /// </summary>

   #region Construction

   /// <summary>
   /// Initializes a new instance of the <see cref="WebEmbed"/> class.
   /// </summary>
   /// <param name="isTemporary">A value indicating whether the instance is temporary.</param>
   public WebEmbed(bool isTemporary) : base(isTemporary) { }

   /// <summary>
   /// Initializes a new instance of the WebEmbed class.
   /// </summary>
   public WebEmbed() { }

   /// <summary>
   /// Gets the allowed target type for this method.
   /// </summary>
   /// <returns>The allowed target type as a <see cref="Type"/> object.</returns>
   protected override Type GetAllowedTargetType()
   {
      // This must agree with the type EmbedElement casts Element to. Otherwise that cast returns
      // null, and the event hooks and getters below have no element to use.
      return typeof(HtmlEmbedElement);
   }

   /// <summary>
   /// Registers the necessary events for the WebEmbed class.
   /// </summary>
   protected override void RegisterEvents()
   {
      // The base registration runs first, and the base unregistration runs last. The
      // EmbedWindowFound subscription is therefore added after the base setup and removed before
      // the base teardown.
      base.RegisterEvents();
      // EmbedElement is an as-cast of Element, so Element must already be an HtmlEmbedElement when
      // events are registered.
      EmbedElement.EmbedWindowFound += OnEmbedWindowFound;
   }


   /// <summary>
   /// Unregisters the events for the WebEmbed class.
   /// </summary>
   protected override void UnregisterEvents()
   {
      // The same method group is removed as was added, so the handler attached in RegisterEvents
      // is the one detached.
      EmbedElement.EmbedWindowFound -= OnEmbedWindowFound;
      base.UnregisterEvents();
   }

   /// <summary>
   /// Represents the event handler for the WebEmbed class that is triggered when an embed window is found.
   /// </summary>
   /// <param name="sender">The source of the event.</param>
   /// <param name="e">The event data.</param>
   /// <remarks>
   /// When fired, you should mark the attach controls as True.
   /// Call the AttachControls(this.Target);
   /// </remarks>
   protected virtual void OnEmbedWindowFound(object sender, EventArgs e)
   {
      // The current Target is passed rather than the sender, so attaching is repeated against
      // whatever this control is already bound to.
      AttachControls(this.Target);
   }

   #endregion

   /// <summary>
   /// Gets the HTML EmbedElement associated with this control.
   /// </summary>
   /// <value>The HTML EmbedElement associated with this control.</value>
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   [MemberVisibility(MemberVisibilityLevel.Framework)]
   protected HtmlEmbedElement EmbedElement => Element as HtmlEmbedElement;

   /// <summary>
   /// Gets the HTML name (NAME) of the control.
   /// </summary>
   /// <returns>The HTML name (NAME) of the control.</returns>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string HtmlName
   {
      get
      {
         // The element is verified before EmbedElement is dereferenced; HtmlSrc below follows the
         // same order.
         VerifyElement();
         return EmbedElement.Name;
      }
   }

   /// <summary>
   /// Gets the URL of the embedded object, as specified by the src attribute.
   /// </summary>
   /// <returns>The URL of the embedded object, as specified by the src attribute.</returns>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string HtmlSrc
   {
      get
      {
         VerifyElement();
         // The value comes straight from the element's src member with no conversion. Whether it
         // is absolute or relative depends on what the element reports.
         return EmbedElement.src;
      }
   }
}
