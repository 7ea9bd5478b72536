using System.Windows.Automation;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Targets
{
	/// <summary>
	/// Interface that provides programmatic access to a Programmatic TextBox framework node.
	/// </summary>
	public interface ITextBoxTarget
		: ITextBoxBaseTarget, IControlTarget, ISensitiveControl
	{
        /// <summary>
        /// Gets or sets the password status of the text box.
        /// </summary>
        /// <value>True if the text box is a password text box.</value>
        bool IsPassword { get; set; }

        /// <summary>
        /// Gets or sets the password character.
        /// </summary>
        /// <value>
        /// Returns the char used to display the characters in a password TextBox control.
        /// </value>
		char PasswordChar { get; set; }
	}
}
