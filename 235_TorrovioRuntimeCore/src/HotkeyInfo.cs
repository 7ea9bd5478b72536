/*
 * Holds a hotkey as two integers: a modifier value and a key.
 */
namespace Torrovio.Runtime.Core;

public class HotkeyInfo
{
	public int KeyModifiers { get; set; }

	public int Key { get; set; }
}
