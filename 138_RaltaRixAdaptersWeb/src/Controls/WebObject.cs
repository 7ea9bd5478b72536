/*
 * WebObject binds to an HtmlObjectElement target and exposes that element's classid, code,
 * codebase, codetype, data, type and name values as read-only strings. RegisterEvents and
 * UnregisterEvents hook the element's ObjectWindowFound event. When that event fires, the control
 * runs AttachControls again with its current Target, so attaching can repeat after the object's
 * window appears. Every getter follows one pattern: VerifyElement first, then a read through the
 * ObjectElement cast of Element.
 */
namespace RaltaRix.Adapters.Web.Controls;

using RaltaRix.TypeManagement;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Represents an Internet Explorer Object element (OBJECT). This control supports all properties and methods
/// associated to an Internet Explorer object element on an html document.
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class WebObject : WebControl
{

   /// <summary>
   /// An object represents an object reference on an HTML page. The window that contains the object
   /// can be hosted within 2 containers: (1) A DIVIEWOBJECT found in IE or (2) a renamed GENERIC CONTAINER
   /// in Internet Explorer * Visual Studio.NET.
   /// The visible types of the object window are: PSEmbedObject, PSShockWave,
   /// AcrobatSplashWin8Class, Shell DocObject View, and PDFRenderWindow.
   /// The following properties on this control are used to access the IHTMLOBJECT element of the object:
   /// * ClassID (indicates the Global ID of the object reference, similar to COM GUIDs)
   /// * Code (the URL of the component if the object is of type Java)
   /// * CodeBase (the parent CAB or EXE containing the executable on the HTML page)
   /// * CodeType (the application-specific media type such as WMP, FLASH OBJECT, etc)
   /// * Data (the URL containg the object reference - such as http://host.example/Object.htm
   /// * Type (the media type such as OBJECT or EMBED
   /// </summary>

   #region Construction

   /// <summary>
   /// Initializes a new instance of the <see cref="WebObject"/> class.
   /// </summary>
   /// <param name="isTemporary">A value indicating whether the instance is temporary.</param>
   public WebObject(bool isTemporary) : base(isTemporary) { }

   /// <summary>
   /// Initializes a new instance of the WebObject class.
   /// </summary>
   public WebObject() { }

   /// <summary>
   /// Gets the allowed target type.
   /// </summary>
   /// <returns>The type of the allowed target.</returns>
   protected override Type GetAllowedTargetType()
   {
      // This must agree with the type ObjectElement casts Element to. Otherwise that cast returns
      // null, and the event hooks and getters have no element to use.
      return typeof(HtmlObjectElement);
   }

   /// <summary>
   /// Registers events for the WebObject class.
   /// </summary>
   protected override void RegisterEvents()
   {
      // The base registration runs first, and the base unregistration runs last, so the
      // ObjectWindowFound subscription sits inside the base setup.
      base.RegisterEvents();
      // ObjectElement is an as-cast of Element, so Element must already be an HtmlObjectElement at
      // registration time.
      ObjectElement.ObjectWindowFound += new EventHandler(OnObjectWindowFound);
   }

   /// <summary>
   /// Unregisters the events for the WebObject class.
   /// </summary>
   protected override void UnregisterEvents()
   {
      // A new EventHandler is built for removal. Delegates compare by target and method, so this
      // still removes the handler added in RegisterEvents.
      ObjectElement.ObjectWindowFound -= new EventHandler(OnObjectWindowFound);
      base.UnregisterEvents();
   }

   /// <summary>
   /// Event handler for the object window found event.
   /// </summary>
   /// <param name="sender">The sender of the event.</param>
   /// <param name="e">The event data.</param>
   /// <remarks>
   /// When fired, you should mark the attach controls as True.
   /// Call the AttachControls(this.Target);
   /// </remarks>
   protected virtual void OnObjectWindowFound(object sender, EventArgs e)
   {
      // The current Target is passed rather than the sender, so attaching is repeated against the
      // target this control already holds.
      AttachControls(this.Target);
   }
   #endregion

   /// <summary>
   /// Gets the HTML Object element associated with this control.
   /// </summary>
   /// <value>The HTML Object element associated with this control.</value>
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   [MemberVisibility(MemberVisibilityLevel.Framework)]
   protected HtmlObjectElement ObjectElement => Element as HtmlObjectElement;

   /// <summary>
   /// Gets the class identifier.
   /// </summary>
   /// <value>The class identifier.</value>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string ClassId
   {
      get
      {
         VerifyElement();
         // Each getter calls VerifyElement before touching ObjectElement, so none of them reads
         // the cast before verification. Any new getter should keep the same order.
         return ObjectElement.ClassId;
      }
   }

   /// <summary>
   /// Gets the HTML code of the element.
   /// </summary>
   /// <remarks>
   /// This property is read-only.
   /// </remarks>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string Code
   {
      get
      {
         VerifyElement();
         // The value is returned exactly as the element reports it, with no parsing or resolution
         // against the document.
         return ObjectElement.Code;
      }
   }

   /// <summary>
   /// Gets the data associated with the object element.
   /// </summary>
   /// <value>The data associated with the object element.</value>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string Data
   {
      get
      {
         VerifyElement();
         // Like the other getters, this reads the element again on every access instead of caching
         // the value.
         return ObjectElement.Data;
      }
   }

   /// <summary>
   /// Gets the code base of the web object.
   /// </summary>
   /// <value>The code base of the web object.</value>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string CodeBase
   {
      get
      {
         VerifyElement();
         // The element's value is passed through unchanged, so any relative path stays relative.
         return ObjectElement.CodeBase;
      }
   }

   /// <summary>
   /// Gets the code type of the web object.
   /// </summary>
   /// <remarks>
   /// The code type represents the type of code associated with the web object.
   /// </remarks>
   /// <value>The code type of the web object.</value>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string CodeType
   {
      get
      {
         VerifyElement();
         // The string is returned as the element holds it; no mapping to a known set of types is
         // done here.
         return ObjectElement.CodeType;
      }
   }

   /// <summary>
   /// Gets the type of the web object.
   /// </summary>
   /// <returns>The type of the web object as a string.</returns>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string Type
   {
      get
      {
         VerifyElement();
         // This property is named Type but returns the element's type attribute as a string, not a
         // System.Type.
         return ObjectElement.Type;
      }
   }

   /// <summary>
   /// Gets the HTML name (NAME) of the added object element.
   /// </summary>
   /// <returns>The HTML name (NAME) of the added object element.</returns>
   [MemberVisibility(MemberVisibilityLevel.Diagnostic)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public string HtmlName
   {
      get
      {
         VerifyElement();
         // The name is read from the element on each call, so it reflects the element's current
         // value rather than one captured at attach time.
         return ObjectElement.Name;
      }
   }

}
