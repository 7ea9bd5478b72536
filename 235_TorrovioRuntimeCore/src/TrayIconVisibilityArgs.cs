/*
 * Event data holding whether the tray icon should be visible.
 */
using System;

namespace Torrovio.Runtime.Core;

public class TrayIconVisibilityArgs(bool visible) : EventArgs
{
	public bool Visible { get; } = visible;
}
