/*
 * Connects a Windows Forms TextBox to the virtual text box interface, so a remote caller holding
 * an ObjectUri can read and change password masking, maximum length and read-only state, read the
 * text length, append text, and clear the box. Every member resolves o.Id through the broker and
 * casts the result to TextBox. Getters throw when that fails; setters and actions do nothing.
 * Supports limits the type-name methods to TextBox instances.
 */
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Takes part in the shared control base for subscription and lookup, and adds only text-box
    /// properties on top of it.
    /// </summary>
    public class TextBoxTranslator : BaseControlTranslator, 
        IVirtualTextBox
    {
        #region Virtual Object Methods (and others used widely)

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The invoke management service.</param>
        public TextBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Determines whether the specified object is supported.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified object is supported; otherwise, <c>false</c>.
        /// </returns>
        public override bool Supports(object o)
        {
            // A null or non-TextBox object is rejected, so both type-name methods below return
            // empty strings for it.
            if (o == null) return false;

            if (o is TextBox) return true;
            return false;
        }

        /// <summary>
        /// Virtuals the interface type name.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // An assembly-qualified "Type,Assembly" name for the virtual interface; an empty
                // string means unsupported.
                return "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }

        /// <summary>
        /// Targets the name of the type.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // Names the concrete virtual target type that stands for a text box.
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual";
            }
            return string.Empty;
        }
        #endregion

        #region IVirtualTextBox Members
        /// <summary>
        /// Gets the password status.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public bool GetIsPassword(ref ObjectUri o)
        {
            // If the id is unknown or the object is not a TextBox, this throws
            // ArgumentNullException naming "o", the same as every getter in this class.
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c == null) throw new ArgumentNullException("o");

            // Masking counts as on for any character other than '\0', so a box masked with '#'
            // reports true just as one masked with '*' does.
            return c.PasswordChar != default(char);
        }

        /// <summary>
        /// Sets the password status.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void SetIsPassword(ref ObjectUri o, bool value)
        {
            // An unresolved id makes this setter a silent no-op rather than an error.
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c != null)
            {
                if (value)
                {
                    // Turning masking on always sets '*', replacing any custom mask character; a
                    // box masked with '#' becomes '*'.
                    c.PasswordChar = '*';
                }
                else
                {
                    // Writing '\0' turns masking off, which is the same test GetIsPassword uses.
                    c.PasswordChar = default(char);
                }
            }
        }

        /// <summary>
        /// Gets the password character.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public char GetPasswordChar(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c == null) throw new ArgumentNullException("o");

            // Returns '\0' when the box is not masked, so this pairs with GetIsPassword as the
            // finer-grained view of the same property.
            return c.PasswordChar;
        }

        /// <summary>
        /// Sets the password character.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="value">The value.</param>
        public void SetPasswordChar(ref ObjectUri o, char value)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c != null)
            {
                // Any character is accepted, including '\0', which has the same effect as
                // SetIsPassword(false).
                c.PasswordChar = value;
            }
        }

        /// <summary>
        /// Gets the max length.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public int GetMaxLength(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c == null) throw new ArgumentNullException("o");

            // Read straight from the control with no translation.
            return c.MaxLength;
        }

        /// <summary>
        /// Sets the max length.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="value">The value.</param>
        public void SetMaxLength(ref ObjectUri o, int value)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c != null)
            {
                // The value is handed to the control unchecked, so the control's own validation
                // decides what is allowed.
                c.MaxLength = value;
            }
        }

        /// <summary>
        /// Gets the read only.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public bool GetReadOnly(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c == null) throw new ArgumentNullException("o");

            // Read straight from the control.
            return c.ReadOnly;
        }

        /// <summary>
        /// Sets the read only.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void SetReadOnly(ref ObjectUri o, bool value)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c != null)
            {
                // Changes only whether the user can edit the text; the methods below still work on
                // a read-only box.
                c.ReadOnly = value;
            }
        }

        /// <summary>
        /// Gets the length of the text.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public int GetTextLength(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c == null) throw new ArgumentNullException("o");

            // Gives the length of the current text in characters without sending the text itself.
            return c.TextLength;
        }

        /// <summary>
        /// Appends the text.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="text">The text.</param>
        public void AppendText(ref ObjectUri o, string text)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c != null)
            {
                // Adds the text at the end of the existing content through the control's own
                // AppendText rather than by reassigning Text.
                c.AppendText(text);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        /// <param name="o">The object.</param>
        public void Clear(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TextBox;
            if (c != null)
            {
                // Empties the text; like the other actions, it does nothing for an unresolved id.
                c.Clear();
            }
        }

        #endregion

    }
}
