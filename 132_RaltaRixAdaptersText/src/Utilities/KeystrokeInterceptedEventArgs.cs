/*
 * Carries an intercepted keystroke to event handlers as the raw key string, a HostKeys value and a
 * HostModifierKeys value, with a Cancel flag inherited from CancelEventArgs.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Text.Utilities
{
  /// <summary>
  /// Defines an <see cref="EventArgs"/> class for the KeystrokeIntercepted event.
  /// </summary>
  /// <remarks>
  /// Use this class to determine what key the user pressed and what modifier keys were pressed at the same time.
  /// </remarks>
	public class KeystrokeInterceptedEventArgs : CancelEventArgs
	{
		/// <summary>
		/// All three values are set only in the constructor and exposed read-only; the key string
		/// is stored as given, so it may be null.
		/// </summary>
		private string mKeyString;
    private HostKeys mKey;
    private HostModifierKeys mModifier;

    /// <summary>
    /// Gets the key string that was pressed
    /// </summary>
    public string KeyString
    {
      get { return mKeyString; }
    }
    /// <summary>
    /// Gets the key that was pressed.
    /// </summary>
		public HostKeys Key
		{
			get { return mKey; }
		}
    /// <summary>
    /// Gets the modifier key that as pressed.
    /// </summary>
		public HostModifierKeys Modifier
		{
			get { return mModifier; }
		}

    /// <summary>
    /// Initializes a new instance of this class.
    /// </summary>
    /// <param name="keyString">The key string that was pressed.</param>
    /// <param name="key">The key that was pressed.</param>
    /// <param name="modifier">The modifier key that as pressed.</param>
    public KeystrokeInterceptedEventArgs(string keyString, HostKeys key, HostModifierKeys modifier)
    {
      mKeyString = keyString;
      mKey = key;
      mModifier = modifier;
    }
	}
}
