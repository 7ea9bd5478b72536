using System.Windows.Forms;

namespace RaltaRix.Adapters.Text.Design
{
    #region CommandKeyPressedDelegate
    /// <summary>
    /// The delegate for the handler to be called when a command key has been pressed.
    /// </summary>
    /// <param name="key">The command key pressed.</param>
    /// <returns>True if the command was handled, false otherwise.</returns>
    public delegate bool CommandKeyPressedDelegate(Keys key);
    #endregion

    #region NonCommandKeyPressedDelegate
    /// <summary>
    /// The delegate for the handler to be called when a non command key has been pressed.
    /// </summary>
    /// <param name="key">The key pressed.</param>
    public delegate void NonCommandKeyPressedDelegate(char key);
    #endregion
}
