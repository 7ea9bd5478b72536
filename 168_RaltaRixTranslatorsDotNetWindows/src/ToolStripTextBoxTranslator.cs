using System;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripTextBoxTranslator : ToolStripItemTranslator, IVirtualTextBox
    {        
        #region constructor
        public ToolStripTextBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }
        #endregion

        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is ToolStripTextBox)
            {
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces";
            }

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual";
            }

            return string.Empty;
        }

        #region IVirtualTextBox Members
        public virtual bool GetIsPassword(ref ObjectUri o)
        {
            return false;
        }

        public virtual void SetIsPassword(ref ObjectUri o, bool value)
        {
        }

        public virtual char GetPasswordChar(ref ObjectUri o)
        {
            return new char();
        }

        public virtual void SetPasswordChar(ref ObjectUri o, char value)
        {
        }

        public virtual int GetMaxLength(ref ObjectUri o)
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if (textBox == null)
                throw new ArgumentNullException("o");
            return textBox.MaxLength;
        }

        public virtual void SetMaxLength(ref ObjectUri o, int value)
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if (textBox != null)
                textBox.MaxLength = value;
        }

        public virtual bool GetReadOnly(ref ObjectUri o)
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if (textBox == null)
                throw new ArgumentNullException("o");
            return textBox.ReadOnly;
        }

        public virtual void SetReadOnly(ref ObjectUri o, bool value)
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if (textBox != null)
                textBox.ReadOnly = value;
        }

        public virtual int GetTextLength(ref ObjectUri o)
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if (textBox == null)
                throw new ArgumentNullException("o");
            return textBox.TextLength;
        }

        public virtual void AppendText(ref ObjectUri o, string text)
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if (textBox != null)
                textBox.AppendText(text);
        }

        public virtual void Clear(ref ObjectUri o)
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if (textBox != null)
                textBox.Clear();
        }
        #endregion        
    }
}
