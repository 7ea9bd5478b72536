/*
 * Exposes a Windows Forms ToolStripTextBox through the virtual text-box interface. Each
 * IVirtualTextBox call carries an ObjectUri whose Id the broker resolves back to the live
 * ToolStripTextBox, and the call then reads or changes that control. Getters throw when the Id
 * does not resolve to a ToolStripTextBox, while setters and actions quietly do nothing in that
 * case. The password members are fixed: the getters report no password and the setters ignore
 * their value.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using static RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Only the text-box specific virtual members are added here; the remaining item behaviour
    /// comes from ToolStripItemTranslator.
    /// </summary>
    public class ToolStripTextBoxTranslator : ToolStripItemTranslator, IVirtualTextBox
    {
        public ToolStripTextBoxTranslator(
            CVirtualBroker virtualBroker,
            IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #region CVirtualControlTranslator overrides

        /// <summary>
        /// Does the translator support the given object
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>true if the translator supports the object, otherwise false</returns>
        public override bool Supports( object o )
        {
            // A null object is never supported, so both type-name methods below return
            // String.Empty for null.
            if( o == null )
            {
                return false;
            }
            // The is test also accepts subclasses of ToolStripTextBox.
            if( o is ToolStripTextBox )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Fully qualified type name of the virtual interface supported by the translator.
        /// This type should implement the IVirtualControl interface.
        /// e.g "RaltaRix.Virtual.Interfaces.IVirtualButton, RaltaRix.Virtual.Interfaces"
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>as above</returns>
        public override string VirtualInterfaceTypeName( object o )
        {
            if( Supports(o) )
            {
                // Returned only when Supports passes; the string is an assembly-qualified name,
                // type first and assembly after the comma.
                return "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces";
            }
            return String.Empty;
        }

        /// <summary>
        /// The Fully qualified type name of the implementation of the virtual interface supported by the translator.
        /// This type should derive from IVirtualControl and also implement the interface returned in VirtualInterfaceTypeName
        /// e.g For the CVirtualButton translator, given IVirtualButton, a typical value would be:
        /// "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual"
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>as above</returns>
        public override string TargetTypeName( object o )
        {
            if( Supports(o) )
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual";
            }
            return String.Empty;
        }

        #endregion

        #region IVirtualTextBox interface & property implementations

        /// <summary>
        /// Always reports false; no password state is read from the control.
        /// </summary>
        public virtual bool GetIsPassword( ref ObjectUri o )
        {
            return false;
        }

        public virtual void SetIsPassword( ref ObjectUri o, bool value )
        {
        }

        /// <summary>
        /// Always returns the null character, so no masking character is ever reported.
        /// </summary>
        public virtual char GetPasswordChar( ref ObjectUri o )
        {
            return '\0';
        }

        public virtual void SetPasswordChar( ref ObjectUri o, char value )
        {
        }

        public virtual int GetMaxLength( ref ObjectUri o )
        {
            // The broker maps the Id back to an object; as yields null both when nothing is found
            // and when the object is not a ToolStripTextBox.
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            // Getters fail with the parameter name o, so the caller sees that the URI did not
            // resolve instead of getting a default value.
            if( textBox == null ) throw new ArgumentNullException("o");

            return textBox.MaxLength;
        }

        public virtual void SetMaxLength( ref ObjectUri o, int value )
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            // Unlike the getters, setters return without error on an unresolved Id, so a stale URI
            // is ignored.
            if( textBox == null ) return;
            
            // Assigned straight to the control, so a negative value is rejected by Windows Forms
            // with an exception.
            textBox.MaxLength = value;
        }

        public virtual bool GetReadOnly( ref ObjectUri o )
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if( textBox == null ) throw new ArgumentNullException("o");
            
            return textBox.ReadOnly;
        }

        public virtual void SetReadOnly( ref ObjectUri o, bool value )
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if( textBox == null ) return;
            
            textBox.ReadOnly = value;
        }

        public virtual int GetTextLength( ref ObjectUri o )
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if( textBox == null ) throw new ArgumentNullException("o");

            // TextLength is the character count of the current text, e.g. 5 for "hello".
            return textBox.TextLength;
        }

        public virtual void AppendText( ref ObjectUri o, string text )
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if( textBox == null ) return;

            // Adds the text after the existing content instead of replacing it.
            textBox.AppendText(text);
        }

        public virtual void Clear( ref ObjectUri o )
        {
            ToolStripTextBox textBox = Broker.GetObjectFromId(o.Id) as ToolStripTextBox;
            if( textBox == null ) return;

            // Empties the text, after which GetTextLength returns 0.
            textBox.Clear();
        }

        #endregion
    }
}
