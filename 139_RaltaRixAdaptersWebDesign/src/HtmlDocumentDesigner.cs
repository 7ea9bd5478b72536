/*
 * Acts as the designer for a whole HTML document during interrogation. It names WebPage as the
 * generated control, attaches URL and title match rules, and resolves which designer should handle
 * a desktop point under each interrogation mode. Point lookups first convert desktop coordinates
 * into document coordinates using the frame element or browser server rectangle. They drill into
 * child frames by handing the unchanged desktop point to the frame document's own designer. The
 * modes "Debug Matching" and "Replace Control" consult the match rule debugger's selected control,
 * both when choosing a designer and in AllowSelection. Mouse events are ignored until the
 * document's ready state reaches 3.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Web.MatchRules;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows;
using System;
using System.CodeDom;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torrovio.RaltaRix.Design;
using System.Windows.Forms.Design;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// This class is the designer for an HTML document.
	/// </summary>
	public class HtmlDocumentDesigner : InterrogationTargetDesigner
	{
		/// <summary>
		/// The ampersand marks H as the menu mnemonic in Windows Forms verb text.
		/// </summary>
		private const string HIGHLIGHT_VERB = "&Highlight";

		#region Private Fields

		/// <summary>
		/// Typed view of the component, null until Initialize succeeds. Nearly every method here
		/// dereferences it.
		/// </summary>
		private HtmlDocument mDocument = null;

		#endregion

		#region Public  Properties

		/// <summary>
		/// Gets the adapter target that this designer is associated with.
		/// </summary>
		public HtmlDocument Document
		{
			get
			{
				return this.mDocument;
			}
		}
		#endregion

		#region Public  Methods

		/// <summary>
		/// This method initialiazes the designer with the corresponding document.
		/// </summary>
		/// <param name="component">Component associated with this designer.</param>
		public override void Initialize(IComponent component)
		{
			// A component that is not an HtmlDocument gives null and is rejected before base
			// initialisation.
			this.mDocument = component as HtmlDocument;

			//
			// Make sure it's an HTML document.
			//
			if (this.mDocument == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not a HtmlDocument.");

			base.Initialize(component);
		}

		/// <summary>
		/// This method gets the parent target for the document. 
		/// </summary>
		/// <param name="control">The control we are working with .</param>
		/// <returns>The document target that is the parent of the specified control.</returns>
		protected override ITarget GetParentTarget(IControl control)
		{
			ITarget parent = null;
			// There are three cases in priority order. A global web page gets no parent and is
			// flagged global. A frame document hangs under its frame element. A top-level document
			// hangs under the browser server.
			if(this.InterrogationService.CreateGlobalWebPage)
			{
				// The control is cast to WebPage here, so this branch relies on receiving the kind
				// of control GetControlType declares.
				parent = null;
				((WebPage)control).IsGlobal = true;
			}
			//
			// Is this document a frame?
			//
			else if (this.Document.Browser != null && this.Document.Browser.IsFrame)
			{
				parent = this.Document.Browser.FrameElement;
			}
			else
			{
				parent = this.Document.InternetExplorerServer;
			}
			return parent;
		}

		/// <summary>
		/// Gets the type of adapter control that this designer is associated with.
		/// </summary>
		/// <returns>The type of the control this target designer creates.</returns>
		public override Type GetControlType()
		{
			return typeof(WebPage);
		}

		/// <summary>
		/// Create a unique name for the Document..
		/// </summary>
		protected override string CreateUniqueName()
		{
			// The document title seeds the generated name, and the base overload makes it unique.
			return this.CreateUniqueName(this.Document.Title);
		}

		/// <summary>
		/// Create the match rules that should be embedded in a source control class.
		/// </summary>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption) 
		{
			// The URL rule is always added. The title rule is added only for a title that is not
			// blank after trimming, so a title of " " produces only the URL rule. The method
			// reports true in every case.
			this.CreateMatchRule(typeof(DocumentUrlMatchRule), control);
			if (this.Document.Title != null && this.Document.Title.Trim() != "")
				this.CreateMatchRule(typeof(DocumentTitleMatchRule), control);

			return true;
		}

		/// <summary>
		/// Flash a document highlight.
		/// </summary>
		public override void FlashHighlight()
		{
			// Highlight ignores its sender and arguments, so nulls are passed.
			Highlight(null, null);
		}


		/// <summary>
		/// Gets the interrogation target designer at the specified location within the desktop.
		/// </summary>
		/// <param name="point">Desktop location where interrogation occurred.</param>
		/// <param name="mode">Interrogation mode - controls which set of match rules to apply.</param>
		/// <returns>The target designer at the designated screen position.</returns>
		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode)
		{
            // This stays null when no designer fits the point in the current mode, and the caller
            // then receives null.
            IInterrogationTargetDesigner interrogationDesigner = null;
			switch (mode)
			{ 
				// Debug matching resolves the designer that corresponds to the control selected in
				// the match rule debugger, rather than simply the element under the point.
				case "Debug Matching":
                {
				    //
					// If the control and it's parent that are selected aren't null, then proceed.
                    //
					IControl control = this.MatchRuleDebuggerService.SelectedControl;
					// A selected control without a parent target can't be tied to any document, so
					// nothing is resolved and null is returned.
					if (control != null && control.Parent != null && control.Parent.Target != null)
					{   
						//
						// If the source control is a WebPage, then it should be the document this designer is for.
						//
						if (control is WebPage)
						{
							//
							// Handle the case where this is a frame differently than it normally is.
							//
							if (this.Document.Browser != null && this.Document.Browser.IsFrame)
							{
								//
								// The parent control is the frame.. go ahead and set it to this.
								//
								if (control.Parent.Target == this.Document.Browser.FrameElement)
									interrogationDesigner = this;
							}
							else if (control.Parent.Target == this.Document.InternetExplorerServer)
							{
								interrogationDesigner = this;
							}
							
							//
							// If the above condition isn't met, this control will probably handle the selection.
							//
							if ( interrogationDesigner == null )
							{
								// When the selected page belongs to another document, the point is
								// offered to a child frame's designer if it lies on a frame. The
								// out element is not needed in this case.
								interrogationDesigner = this.GetDesignerFromChildFrame( mode, point, out HtmlElement notused);
							}
						}
						//
						// Handle the case where the control is a WebControl.
						//
						else if (control is WebControl)
						{
							WebControl webControl = control as WebControl;

							//
							// This will be the case if we are a frame.
							//
							HtmlDocument documentHtmlElement = control.Parent.Target as HtmlDocument;
							// For a frame, the parent target is an element rather than a document,
							// so the element's owning document is used for the comparison below.
							if (documentHtmlElement == null && control.Parent.Target is HtmlElement)
							{
								//
								// Get the frameset browser now.
								//
								documentHtmlElement = ((HtmlElement)control.Parent.Target).Document;
							}

							// Only web controls whose page is this document are resolved here. Any
							// other control is searched for through the child designer lookup.
							if (documentHtmlElement == this.Document)
							{
								//
                                // Look for controls that have an ID attribute.
                                //
                                if (webControl.UseElementId)
                                {
                                    // Element id matching can't be debugged by position, so a
                                    // warning is recorded against the control and the designer
                                    // stays null.
                                    this.ControlCreationErrorService.SetError(control, string.Format(USE_ELEMENT_ID_DEBUG_MATCH_WARNING_MESSAGE, control.Site.Name));
                                }
                                else
                                {
                                    //
                                    // Look for controls that have a tagName.
                                    //
                                    string tagName = webControl.TagName.ToUpper();
                                    // The search starts at the innermost element under the point
                                    // and climbs through its parents. The first element whose tag
                                    // matches case-insensitively and that the provider lists among
                                    // its targets wins. For example, a click on text nested inside
                                    // a matching element climbs from the inner element to that
                                    // element.
                                    HtmlElement elementFromPoint = this.GetElementFromPoint(point);

                                    // The provider comes from the parent's target; if that target
                                    // does not implement ITargetProvider, no search is made and
                                    // the designer stays null.
                                    ITargetProvider provider = (control.Parent == null) ? control.Adapter : control.Parent.Target as ITargetProvider;
                                    if (provider != null)
                                    {
                                        // Targets are fetched once and reused for every element
                                        // checked during the climb.
                                        ICollection targets = provider.GetTargets(control);

										//
										// Iterate through the children.
										//
										while (elementFromPoint != null && interrogationDesigner == null)
                                        {
                                            // 
											// Is the tagName the same as this control's tagname?.
											//
											if (elementFromPoint.TagName.ToUpper() == tagName)
                                            {
												//
												// If so, return the designer for this Element.
												//
												foreach (ITarget target in targets)
                                                {
                                                    // The comparison is by reference: the element must
                                                    // be the very object the provider returned.
                                                    if (target == elementFromPoint)
                                                    {
                                                        interrogationDesigner = (IInterrogationTargetDesigner)this.TargetDesignerContainer.GetDesigner(elementFromPoint);
                                                        break;
                                                    }
                                                }
                                            }

                                            // Climbing ends when Parent yields null or once a
                                            // designer has been found.
                                            elementFromPoint = elementFromPoint.Parent;
                                        }
                                    }
                                }
                            }
                            //
                            // Get the designer from the child document..
                            //
                            else
                            {
                                interrogationDesigner = this.GetChildDesignerAtPoint(point, mode);
                            }
                        }

						else
						{
							HtmlElement htmlElement = this.GetElementFromPoint(point);
							
							// For other kinds of control, the element's own designer refines the
							// same desktop point and mode, and its answer is returned directly.
							interrogationDesigner = (IInterrogationTargetDesigner)this.TargetDesignerContainer.GetDesigner(htmlElement);
							if (interrogationDesigner != null)
								return interrogationDesigner.GetDesignerAtPoint(point, mode);
						}
					} //End if the Source control and Parent selected control are null.

					break;
                }
				// A designer found through a child frame under the point takes precedence.
				// Otherwise the kind of the selected control decides how the designer is chosen.
				case "Replace Control":
                {
					IControl selectedControl = this.MatchRuleDebuggerService.SelectedControl;
					if (selectedControl != null)
					{
						interrogationDesigner = this.GetDesignerFromChildFrame(mode, point, out HtmlElement htmlElementFromPoint);

						if (interrogationDesigner == null)
						{
							//
							// Handle a global web page differently.
							//
							if (selectedControl is WebPage)
							{
								// A selected web page is answered by this document's own designer.
								interrogationDesigner = this;
							}
							//
							// Handle a web control differently.
							//
							else if (selectedControl is WebControl)
							{
								// This is the same case-insensitive climb as in debug matching,
								// but without checking the provider's targets. The nearest element
								// with the control's tag is taken.
								string tagName = ((WebControl)selectedControl).TagName.ToUpper();
								while (htmlElementFromPoint != null)
								{
									//
									// If we found a matching parent, return its designer.
									//
									if (htmlElementFromPoint.TagName.ToUpper() == tagName)
									{
										interrogationDesigner = (IInterrogationTargetDesigner)this.TargetDesignerContainer.GetDesigner(htmlElementFromPoint);
										break;
									}
									htmlElementFromPoint = htmlElementFromPoint.Parent;
								}
							}
							//
							// Handle the case where this is a child target.
							//
							else
							{
								// For other kinds of control, the element's designer resolves the
								// point further.
								interrogationDesigner = (IInterrogationTargetDesigner)this.TargetDesignerContainer.GetDesigner(htmlElementFromPoint);

								if (interrogationDesigner != null)
									interrogationDesigner = interrogationDesigner.GetDesignerAtPoint(
										point,
										mode);

								// IsAssignableFrom is true when the designer's control type equals
								// or derives from the selected control's type. For example, a
								// selected BasicButton passes against a designer producing
								// BasicButton; any result that does not pass is discarded.
								if (interrogationDesigner != null && selectedControl.GetType().IsAssignableFrom(interrogationDesigner.GetControlType()) == false)
							    {
									//
									// The selected control is not of the correct type to support the item
									// we are on.. thus reject it.
									//
									interrogationDesigner = null;
								}
							}
						}
					}
					break;
                }
				case "HTML Table Designer":
                {
                    // The general child lookup is only a fallback. The nearest enclosing
                    // HtmlTableElement, if there is one, replaces it with its own designer.
                    interrogationDesigner = this.GetChildDesignerAtPoint(point, mode);

					HtmlElement htmlElementFromPoint = this.GetElementFromPoint(point);
					while (htmlElementFromPoint != null)
					{
						if (htmlElementFromPoint is HtmlTableElement)
						{
							interrogationDesigner = (IInterrogationTargetDesigner)this.TargetDesignerContainer.GetDesigner(htmlElementFromPoint);
							break;
						}
						htmlElementFromPoint = htmlElementFromPoint.Parent;
					}
					break;
                }
				default:
                {
                    // Any other mode uses the plain child lookup: a frame first, then the designer
                    // of the element under the point.
                    interrogationDesigner = this.GetChildDesignerAtPoint(point, mode);
					break;
                }
			}
			return interrogationDesigner;
		}


		/// <summary>
		/// Gets the interrogation target designer at the specified location within the desktop.
		/// </summary>
		/// <param name="point">Desktop location where interrogation occurred.</param>
		/// <param name="mode">Interrogation mode - controls which set of match rules to apply.</param>
		/// <returns>The target designer at the designated screen position.</returns>
		private IInterrogationTargetDesigner GetChildDesignerAtPoint(Point point, string mode)
		{
			// Frames are checked first. Otherwise the designer of the element under the point
			// refines the lookup, and null is returned when no designer exists for that element.
			IInterrogationTargetDesigner interrogationDesigner = this.GetDesignerFromChildFrame(mode, point, out HtmlElement htmlElementFromPoint);

			if (interrogationDesigner == null)
			{
				interrogationDesigner = (IInterrogationTargetDesigner)this.TargetDesignerContainer.GetDesigner(htmlElementFromPoint);
				if (interrogationDesigner != null)
				{
					interrogationDesigner = interrogationDesigner.GetDesignerAtPoint(point, mode);
				}
			}

			return interrogationDesigner;
		}

		/// <summary>
		/// Looks up the element under the point and, when it is a frame with a loaded document,
		/// asks that document's designer to resolve the point. The element is always returned
		/// through the out parameter, so callers can continue without a second lookup.
		/// </summary>
		private IInterrogationTargetDesigner GetDesignerFromChildFrame(string mode, Point point, out HtmlElement element)
		{
			IInterrogationTargetDesigner interrogationDesigner = null;
			element = GetElementFromPoint(point);
			//
			// If this element is a HtmlFrameElement, then we want it's document.
			//
			if (element is HtmlFrameElement htmlFrameElementFromPoint &&
				htmlFrameElementFromPoint.FrameBrowser != null &&
				htmlFrameElementFromPoint.FrameBrowser.Document != null)
			{
				interrogationDesigner = (IInterrogationTargetDesigner)this.TargetDesignerContainer.GetDesigner(htmlFrameElementFromPoint.FrameBrowser.Document);

				// The desktop point is passed unchanged because the frame document's designer
				// applies its own frame rectangle offset in GetElementFromPoint.
				interrogationDesigner = interrogationDesigner.GetDesignerAtPoint(point, mode);
			}

			return interrogationDesigner;
		}

		/// <summary>
		/// This method calls the base class to determine if the user should be allowed to select
		/// this object, and if so, calls the control selection service to provide visual feedback.
		/// </summary>
		/// <param name="mode">Interrogation mode - controls which set of match rules to apply.</param>
		protected override bool AllowSelection(string mode)
		{
			switch (mode)
			{
				case "Debug Matching":
					// Debug matching allows selecting this document only when the selected control
					// is a web page whose parent target is this document's frame element or, for a
					// top-level document, its browser server. Anything else returns false.
					IControl selectedControl = this.MatchRuleDebuggerService.SelectedControl;
					if (selectedControl != null && selectedControl.Parent != null && selectedControl.Parent.Target != null)
					{
						//
						// If this is the selected match object then highlight it... only highlight the web page and the frame for the target.
						//
						if (selectedControl is WebPage)
						{
							if (this.Document.Browser != null && this.Document.Browser.IsFrame)
							{
								//
								// If the match rule is the web page and the match rule's parent is this document's browser.
								//
								if (selectedControl.Parent.Target == this.Document.Browser.FrameElement)
									return true;

							}
							else if (selectedControl.Parent.Target == this.Document.InternetExplorerServer)
								return true;
						}
					}
					return false;
				case "Replace Control":
					// Replace Control refuses when nothing is selected or when the selected
					// control's type is not assignable from WebPage. Otherwise it falls through to
					// true.
					selectedControl = this.MatchRuleDebuggerService.SelectedControl;
					//
					// Check here.. if the control isn't the same type as this type of control then
					// we don't proceed.
					//
					if (selectedControl == null || 
						selectedControl.GetType().IsAssignableFrom(this.GetControlType()) == false)
					{
						return false;
					}
					break;
            }
			// Modes other than the two above always allow selection.
			return true;
		}

		/// <summary>
		/// This method will get an element from a specified point withint the document.
		/// </summary>
		/// <param name="point">Desktop location where interrogation occurred.</param>
		/// <returns>The HTML element at the specified point.</returns>
		protected virtual HtmlElement GetElementFromPoint(Point point)
		{
			Rectangle itemBounds;
			
			//
			// If this is a frame document, then we should get the frame element rectangle.
			//
			if (this.Document.Browser != null && this.Document.Browser.IsFrame)
			{
				// A frame document's coordinates begin at its frame element, so that element's
				// screen rectangle serves as the origin.
				itemBounds = this.Document.Browser.FrameElement.CalculateScreenRectangle();
			}
			//
			// If it's IE, then the window will be 0,0.
			//
			else
			{
				itemBounds = this.Document.InternetExplorerServer.ScreenRectangle;
			}

			//
			// Offset the point by the search rect of the doc, then get the element.
			//
			point.Offset(-itemBounds.X, -itemBounds.Y);
			// Point is a struct passed by value, so Offset does not change the caller's point. For
			// example, desktop point (500, 300) with a bounds origin at (100, 50) becomes (400,
			// 250) before the document lookup.
			return this.Document.GetElementFromPoint(point);
		}

		/// <summary>
		/// This method will try to highlight the HtmlObject being displayed on the screen.
		/// </summary>
		public override void OnMouseUp(string mode)
		{
			//
			// This will prevent us from trying to do anything with any initializing docs.
			//
			if ((int)this.Document.ReadyState >= 3)
			{
				// Navigation is switched off while the base handles the mouse-up. The finally
				// block restores it even if the base throws.
				if (this.Document.Browser != null)
					this.Document.Browser.AllowNavigation = false;

				try
				{
					base.OnMouseUp(mode);
				}
				finally
				{
					if (this.Document.Browser != null)
						this.Document.Browser.AllowNavigation = true;
				}
			} // End if the document is ready.
		}

		/// <summary>
		/// This method sends a highlight command to the document.
		/// </summary>
		protected override void Invert()
		{
			// Inverts the body's rectangle in the browser server window, whereas Highlight inverts
			// the document's own rectangle.
			InterrogationHelper.Invert(this.Document.InternetExplorerServer.Handle, this.Document.Body.CalculateRectangle());
		}

		/// <summary>
		/// This method will try to highlight the HtmlObject being displayed on the screen.
		/// </summary>
		public override void OnMouseEnter(string mode)
		{
			//
			// This will prevent us from trying to do anything with any initializing docs.
			//
			if ((int)this.Document.ReadyState >= 3)
			{
				//
				// This will get the interrogation designer from the container.
				//
				base.OnMouseEnter(mode);
			} // End if the document is ready.
		}

		/// <summary>
		/// This method will try to highlight the HtmlObject being displayed on the screen.
		/// </summary>
		public override void OnMouseLeave(string mode)
		{
			//
			// This will prevent us from trying to do anything with any initializing docs.
			//
			if ((int)this.Document.ReadyState >= 3)
			{
				//
				// This will get the interrogation designer from the desktop.
				//
				base.OnMouseLeave(mode);
			} // End if the document is ready).
		}

		/// <summary>
		/// This method will add verbs for the root document.
		/// </summary>
		protected override void AddVerbs(IList<DesignerVerb> verbs)
		{
			// Base verbs come first, then View Source and the Highlight verb, which is marked not
			// to be grouped.
			base.AddVerbs(verbs);
			verbs.Add(new DesignerVerb("View Source", new EventHandler(OnViewSource)));

			verbs.Add(new ExtendedDesignerVerb(HIGHLIGHT_VERB, new EventHandler(Highlight)) { ShouldBeGrouped = false });
		}

		/// <summary>
		/// This method will add highlight to the document object.
		/// </summary>
		protected virtual void Highlight(object sender, EventArgs args)
		{
			// The document's browser tab is activated and the server window brought to the
			// foreground before flashing, so the inverted area is on screen.
			this.Document.ActivateLegacyBrowserTab(Adapter, false);
			this.mDocument.InternetExplorerServer.SetForegroundWindow();
			Thread.Sleep(100);
			//
			// "Flash" 10 times.
			//
			for (int i = 0; i < 10; i++)
			{
				// Each pass inverts twice, 100 ms apart, so the area ends in its original state.
				// Ten passes plus the initial pause block the calling thread for about 2.1
				// seconds.
				Thread.Sleep(100);
				InterrogationHelper.Invert(this.mDocument.InternetExplorerServer.Handle, this.mDocument.CalculateRectangle());
				Thread.Sleep(100);
				InterrogationHelper.Invert(this.mDocument.InternetExplorerServer.Handle, this.mDocument.CalculateRectangle());
			}
		}

		/// <summary>
		/// This method will view the source for the current document. 
		/// </summary>
		protected void OnViewSource(object sender, EventArgs args)
		{
			if (this.Document != null)
			{
				// Reading the source or showing the form may throw. Any exception is published and
				// reported with a generic error message instead of propagating.
				try
				{
					string source = this.Document.Source;
					Forms.ViewSourceForm form = new Forms.ViewSourceForm(source);
					this.UIService.ShowDialog(form);
				}
				catch (Exception exception)
				{
					Diagnostic.PublishException(exception);
					this.UIService.ShowMessage("Unable to view source.", "Error");
				}
			}
			else	
			{
				// With no document there is no source to show, so the same error message is
				// displayed.
				this.UIService.ShowMessage("Unable to view source.", "Error");
			}
		}
		#endregion

		#region Constants

		/// <summary>
		/// This constant is the warning message displayed when a source control with UseElementId set to True is 
		/// selected by the Match Rule debugger and the debugger is attempting highlight a web control object.
		/// It's not valid to highlight a web control when the Match Rule debugger is in debug mode.
		/// </summary>
		protected const string USE_ELEMENT_ID_DEBUG_MATCH_WARNING_MESSAGE = "The selected web control {0} cannot be match-debugged while its UseElementID property is set to True.";
		#endregion
	}
}
