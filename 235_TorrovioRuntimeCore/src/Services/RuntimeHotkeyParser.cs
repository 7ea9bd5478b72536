/*
 * Turns a hotkey string such as Ctrl+Shift+F5 into a modifier bit mask and a key code, split on
 * plus signs.
 */
#region Using Directives

using Torrovio.RaltaRix;

using System;

#endregion Using Directives

namespace Torrovio.Runtime.Core.Services;

/// <summary>
/// Describes tool hotkeys.
/// </summary>
[Service(typeof(IRuntimeHotkeyParser), ServiceType.Transient, SupportedContainers.RobotManager | SupportedContainers.RuntimeServices | SupportedContainers.StudioPrimaryDebugger)]
public class RuntimeHotkeyParser
	: IRuntimeHotkeyParser
{
	/// <summary>
	/// A special modifier key that denotes Windows is being sent,
	/// when hotkeys win stop, they are not preceeded by the Windows VirtualKey up or down key events.
	/// Therefore to maintain LLMouseHook providing correct modifier key state, we will adjust the state ourselves.
	/// </summary>
	private const int MOD_WINDOWS = 0x0008;

	/// <summary>
	/// Alt, Ctrl, Shift and Windows set bits 1, 2, 4 and 8, matched without regard to case. For
	/// example, Ctrl+Shift+F5 gives modifiers 6 and the numeric value of Keys.F5. An empty string
	/// returns a default HotkeyInfo.
	/// </summary>
	public HotkeyInfo ParseHotKey(string hotkey)
	{
		if (string.IsNullOrEmpty(hotkey))
		{
			return new HotkeyInfo();
		}

		int modNumber = 0;
		int keyNumber = 0;

		var splits = hotkey.Split('+');
		foreach (var split in splits)
		{
			if (string.Compare(split, "Alt", StringComparison.OrdinalIgnoreCase) == 0)
			{
				modNumber |= 0x0001;
			}
			else if (string.Compare(split, "Ctrl", StringComparison.OrdinalIgnoreCase) == 0)
			{
				modNumber |= 0x0002;
			}
			else if (string.Compare(split, "Shift", StringComparison.OrdinalIgnoreCase) == 0)
			{
				modNumber |= 0x0004;
			}
			else if (string.Compare(split, "Windows", StringComparison.OrdinalIgnoreCase) == 0)
			{
				modNumber |= MOD_WINDOWS;
			}
			else
			{
				// Any other token is converted with KeysConverter. If there are several such
				// tokens, the last one becomes the key.
				var converter = new System.Windows.Forms.KeysConverter();
				var key = (System.Windows.Forms.Keys) converter.ConvertFromString(split);
				keyNumber = Convert.ToInt32(key);
			}
		}

		return new HotkeyInfo
		{
			KeyModifiers = modNumber,
			Key = keyNumber
		};
	}
}
