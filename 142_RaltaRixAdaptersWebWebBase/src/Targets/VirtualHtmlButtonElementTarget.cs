/*
 * Wraps a remote virtual HTML button element as a target that the designer can show, and forwards
 * reads and writes of its name, value, text and type to that element using the shared object id.
 * Initialize must run first, because it picks the button element out of the supplied virtual
 * controls. Every property then goes through NativeButtonElement, which throws once the target is
 * disposed. Dispose releases the remote element before the base cleanup runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase.Controls;
using Torrovio.Remoting;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlButtonElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxBitmap(typeof(Button), "Button.bmp"), ToolboxItem(false)]
	public class VirtualHtmlButtonElementTarget : VirtualHtmlElementTarget, IHtmlButtonElementTarget
    {
        /// <summary>
        /// Set only by Initialize, to the first IVirtualHtmlButtonElement found in the list; it
        /// stays null until then.
        /// </summary>
        private IVirtualHtmlButtonElement mIHTMLButtonElement;

        /// <summary>
        /// The class name.
        /// </summary>
        public override string VirtualClassName
        {
            get
            {
                return "HTMLButtonElement";
            }
        }

        [Browsable(false)]
        public IVirtualHtmlButtonElement NativeButtonElement
        {
            get
            {
                // Every property below reads through this getter, so after disposal each of them
                // throws ObjectDisposedException.
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                return mIHTMLButtonElement;
            }
        }


        [Description("Gets the type of button.")]
        public ButtonType Type
        {
            get
            {
                // mObjectId is passed by ref, so the remote call can change the object id that
                // later calls use.
                string type = NativeButtonElement.GetButtonType(ref mObjectId);
                // The raw type string is parsed into a ButtonType, and ButtonType.Button is passed
                // in as the fallback value.
                return (ButtonType)HtmlUtilities.ParseEnum(typeof(ButtonType), ButtonType.Button, type, this);
            }
        }

        [Browsable(true), ReadOnly(false), Description("Gets or sets the name that was assigned to this element by its developer.")]
        public override string Name
        {
            get
            {
                return NativeButtonElement.GetHtmlName(ref mObjectId);
            }
            set
            {
                NativeButtonElement.SetHtmlName(ref mObjectId, value);
            }
        }


        [Browsable(true), ReadOnly(false), Description("Gets or sets the value associated with the button.")]
        public override string Value
        {
            get
            {
                return NativeButtonElement.GetHtmlValue(ref mObjectId);
            }
            set
            {
                NativeButtonElement.SetHtmlValue(ref mObjectId, value);
            }
        }


        [Browsable(true), ReadOnly(false), Description("Gets or sets the text associated with the button.")]
        public override string Text
        {
            get
            {
                // Text has no storage of its own: it reads and writes the same remote value as
                // Value, so setting Text also changes Value.
                return Value;
            }
            set
            {
                Value = value;
            }
        }

        [Browsable(false), Description("The form this control is part of.")]
        public IHtmlFormElementTarget FormElement
        {
            get
            {
                return GetFormElement();
            }
        }


        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            foreach (object virtualControl in virtualControls)
            {
                // Only the first match is kept; any later button elements in the list are ignored.
                if (virtualControl is IVirtualHtmlButtonElement)
                {
                    mIHTMLButtonElement = (IVirtualHtmlButtonElement)virtualControl;
                    break;
                }
            }

            // This throws before base.Initialize is called, so the base is never initialized
            // without a button element.
            if (mIHTMLButtonElement == null)
            {
                throw new BaseApplicationException("IVirtualHtmlButtonElement not found in virtualControls list");
            }
        
            base.Initialize(uri,virtualControls, container);
        }

        protected override void Dispose(bool disposing)
        {
            // Errors from Release are caught and published, so that base.Dispose below still runs.
            try
            {
                if (mIHTMLButtonElement != null)
                {
                    mIHTMLButtonElement.Release(ref mObjectId);
                }
            }
            catch (Exception x)
            {
                HtmlUtilities.PublishInnerMostExceptionMessage(x, this.Uri);
            }

            base.Dispose(disposing);
        }
    }
}
