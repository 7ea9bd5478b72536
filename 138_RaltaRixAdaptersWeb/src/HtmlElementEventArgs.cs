/*
 * Wraps one MSHTML event object so handlers can read it as .NET values. The constructor casts that
 * single event object to its three extended interfaces and caches the document, the document's
 * server window and that window's process. The element properties run on the process's thread
 * through Invoke and let the document wrap the native element. Cancel and BubbleEvent are inverted
 * views of ReturnValue and CancelBubble. After Dispose the NativeEvent getters throw
 * ObjectDisposedException, so every property that reads through them throws as well.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Windows;

using mshtml;

namespace RaltaRix.Adapters.Web
{
	public class HtmlElementEventArgs :  EventArgs, IDisposable
	{
		/// <summary>
		/// Matches the parameterless element getters so each one can pass itself to the process's
		/// Invoke.
		/// </summary>
		private delegate HtmlElement GetElementDelegate();
		#region fields
		private bool mDisposed=false;

		private RaltaRix.Adapters.Windows.IWindowsAdapter mAdapter;	 		  																				
		private RaltaRix.Adapters.Windows.IWindowsProcess mProcess;	 		  																				

		private InternetExplorerServer mServer;
		private HtmlDocument mDocument;
		private mshtml.IHTMLEventObj mIHTMLEventObj;
		private IHTMLEventObj2 mIHTMLEventObj2;
		private IHTMLEventObj3 mIHTMLEventObj3;
		private IHTMLEventObj4 mIHTMLEventObj4;
		#endregion fields

		public HtmlElementEventArgs(RaltaRix.Adapters.Windows.IWindowsAdapter adapter,HtmlDocument document,IHTMLEventObj htmlEvent)
		{
			this.mIHTMLEventObj=htmlEvent;
			// Each cast queries the same COM object for another interface, so the constructor
			// throws InvalidCastException if the event object lacks any of them.
			this.mIHTMLEventObj2=(IHTMLEventObj2)htmlEvent;
			this.mIHTMLEventObj3=(IHTMLEventObj3)htmlEvent;
			this.mIHTMLEventObj4=(IHTMLEventObj4)htmlEvent;

			this.mAdapter=adapter;
			this.mDocument=document;
			this.mServer=mDocument.InternetExplorerServer;							
			// Throws if the document's server is not a Window; the process cached here decides
			// which thread the element getters run on.
			this.mProcess=((RaltaRix.Adapters.Windows.Window)mServer).Process;
		}


		#region properties
		public IHTMLEventObj NativeEvent
		{
			get
			{
				if(this.mDisposed)
					throw new ObjectDisposedException(this.GetType().Name);
				return this.mIHTMLEventObj;
			}
		}
		public IHTMLEventObj2 NativeEvent2
		{
			get
			{
				if(this.mDisposed)
					throw new ObjectDisposedException(this.GetType().Name);
				return this.mIHTMLEventObj2;
			}
		}
		public IHTMLEventObj3 NativeEvent3
		{
			get
			{
				if(this.mDisposed)
					throw new ObjectDisposedException(this.GetType().Name);
				return this.mIHTMLEventObj3;
			}
		}
		public IHTMLEventObj4 NativeEvent4
		{
			get
			{
				if(this.mDisposed)
					throw new ObjectDisposedException(this.GetType().Name);
				return this.mIHTMLEventObj4;
			}
		}
		public bool Cancel
		{
			// Inverted, so setting Cancel to true writes false into returnValue.
			get{return !ReturnValue;}
			set{ReturnValue=!value;}
		}
		public bool BubbleEvent
		{
			// Inverted, so setting BubbleEvent to false sets cancelBubble to true.
			get{return !CancelBubble;}
			set{CancelBubble=!value;}
		}
		public Point ClientMousePosition
		{
			get
			{return new Point(this.NativeEvent.clientX,this.NativeEvent.clientY);}
		}
		public HtmlEvent EventType
		{
			get
			{
				// A null or unrecognised type string makes Parse throw, and the empty catch leaves
				// this fallback of unknown.
				HtmlEvent retVal=HtmlEvent.unknown;
				try
				{
					// Matching ignores case, so the native type string only needs to spell an enum
					// member's name.
					retVal=(HtmlEvent)System.Enum.Parse(typeof(HtmlEvent),NativeEvent.type,true);					
				}
				catch {}
				return retVal;
			}
		}
		public MouseButtons MouseButtonsPressed
		{
			get
			{
				// Starts with no flags and ORs in one flag per set bit, so a button value of 3
				// gives Left plus Right; any other bits are ignored.
				MouseButtons retVal=new MouseButtons();
				int val=this.NativeEvent.button;

				if( (val & 1)!=0)
					retVal|=MouseButtons.Left;
                if ( (val & 2)!=0)
                    retVal|=MouseButtons.Right;
				if( (val & 4)!=0)
					retVal|=MouseButtons.Middle;

				return retVal;
			}
		}
		public HtmlElement FromElement
		{
			get{return GetFromElement();}
		}
		private HtmlElement GetFromElement()
		{			
			HtmlElement retVal=null;
			// When called off the owning thread, the method invokes itself on that thread, where
			// InvokeRequired is false and the else branch does the work.
			if(mProcess.InvokeRequired)
				retVal=mProcess.Invoke(new GetElementDelegate(this.GetFromElement),new object[]{}) as HtmlElement;
			else
			{
				try
				{
				// A null native element yields null rather than a wrapper; any exception is
				// published and then rethrown to the caller.
				if(this.NativeEvent.fromElement!=null)
					retVal=mDocument.CreateElement(this.NativeEvent.fromElement);//we delegate creation out to the document in case we eventually allow for different types of element classes in this event
				}
				catch(Exception ex){Diagnostic.PublishException(ex); throw;}
			}
			return retVal;
		}
		public HtmlElement SourceElement
		{
			get{return GetSourceElement();}
		}
		private HtmlElement GetSourceElement()
		{
			HtmlElement retVal=null;
			// Same thread hop and null rule as GetFromElement, applied to srcElement.
			if(mProcess.InvokeRequired)
				retVal=mProcess.Invoke(new GetElementDelegate(this.GetSourceElement),new object[]{}) as HtmlElement;
			else
			{
				try
				{
					if(this.NativeEvent.srcElement!=null)
						retVal=mDocument.CreateElement(this.NativeEvent.srcElement);//we delegate creation out to the document in case we eventually allow for different types of element classes in this event
				}
				catch(Exception ex){Diagnostic.PublishException(ex); throw;}
			}
			return retVal;
		}
		internal int KeyPressCode
		{
			get{return NativeEvent.keyCode;}
		}
		public Point MousePosition
		{
			get{return new Point(this.NativeEvent.x,this.NativeEvent.y);}
		}
		public Point OffsetMousePosition
		{
			get{return new Point(this.NativeEvent.offsetX,this.NativeEvent.offsetY);}
		}
		public HtmlElement ToElement
		{
			get{return GetToElement();}
		}
		private HtmlElement GetToElement()
		{
			HtmlElement retVal=null;
			// Same thread hop and null rule as GetFromElement, applied to toElement.
			if(mProcess.InvokeRequired)
				retVal=mProcess.Invoke(new GetElementDelegate(this.GetToElement),new object[]{}) as HtmlElement;
			else
			{
				try
				{
					if(this.NativeEvent.toElement!=null)
						retVal=mDocument.CreateElement(this.NativeEvent.toElement);//we delegate creation out to the document in case we eventually allow for different types of element classes in this event
				}
				catch(Exception ex){Diagnostic.PublishException(ex); throw;}
			}
			return retVal;
		}
		public bool Alt
		{
			get{return NativeEvent.altKey;}
		}
		public bool Control
		{
			get{return NativeEvent.ctrlKey;}
		}
		public bool Shift
		{
			get{return NativeEvent.shiftKey;}
		}

		public string PropertyName
		{
			get{return NativeEvent2.propertyName;}
		}
		public int MouseWheelDelta
		{
			get{return NativeEvent4.wheelDelta;}
		}
		internal bool CancelBubble
		{
			get{return this.NativeEvent.cancelBubble;}
			set{NativeEvent.cancelBubble=value;}
		}
		internal bool ReturnValue
		{
			// returnValue is a variant; when it holds no Boolean, it counts as true, so Cancel
			// reads false until a handler sets it.
			get{return NativeEvent.returnValue is Boolean? (bool)NativeEvent.returnValue:true;}
			set{NativeEvent.returnValue=value;}
		}
		#endregion properties

		#region IDisposable Members
		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				// The lock and the flag check together ensure that only the first call marks the
				// object as disposed.
				lock(this)
				{
					if(!this.mDisposed)
					{
						this.mDisposed=true;
						this.mIHTMLEventObj=null;
						this.mIHTMLEventObj2=null;
					}
				}
			}
		}
		~HtmlElementEventArgs()
		{
			// Passing false skips the whole body of Dispose(bool), so finalization changes no
			// state.
			Dispose(false);
		}
		#endregion
	}
}
