/*
 * Reads monitor information from the Windows Forms Screen and SystemInformation classes and
 * returns it through a service interface. Most queries come in two forms: one takes a Screen
 * object and reads its properties after a null check, the other takes a one-based screen number,
 * checks it against Screen.AllScreens.Length and reads AllScreens at that number minus one.
 * Nothing is stored, so every call reflects the displays as the system reports them at that
 * moment. Bounds cover the whole screen, while the working area leaves out areas such as the
 * taskbar.
 */
using Torrovio.RaltaRix;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Screen = System.Windows.Forms.Screen;

namespace Torrovio.Controls.Services;

/// <summary>
/// Provides Screen utilities.
/// </summary>
[ExcludeFromCodeCoverage]
[Service(typeof(IScreenInformationService), ServiceType.CrossThreaded, SupportedContainers.Both)]
[ToolboxBitmap(typeof(IScreenInformationService), "StringUtils.bmp")]
public class ScreenInformationService : IScreenInformationService
{
	#region Methods

	/// <summary>
	/// Gets the number of screen instances.
	/// </summary>
	/// <returns>The number of screen instances.</returns>
	public Int32 GetScreenCount() => Screen.AllScreens.Length;

	/// <summary>
	/// Gets the primary screen.
	/// </summary>
	/// <returns>The primary screen.</returns>
	public Screen GetPrimaryScreen() => Screen.PrimaryScreen;

	/// <summary>
	/// Gets the all screens.
	/// </summary>
	/// <returns>An array of all screens.</returns>
	public Screen[] GetAllScreens() => Screen.AllScreens;

	/// <summary>
	/// Gets the bounds of a screen.
	/// </summary>
	/// <param name="screenIndex">The one-based index value of the screen you are trying to get bounds for.</param>
	/// <returns>The bounds.</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	/// Raised when <paramref name="screenIndex"/> is out of range.
	/// </exception>
	public Rectangle GetBounds(Int32 screenIndex)
	{
		// Test args.
		if (screenIndex <= 0 || screenIndex > Screen.AllScreens.Length)
			throw new ArgumentOutOfRangeException(nameof(screenIndex));

		// The check above allows 1 up to the screen count, so with two screens 1 reads
		// AllScreens[0] and 2 reads AllScreens[1], while 0 or 3 throws; use IsPrimary to learn
		// which number is the primary screen.
		return Screen.AllScreens[screenIndex - 1].Bounds;
	}

	/// <summary>
	/// Gets the bounds  of a screen.
	/// </summary>
	/// <param name="screen">The screen object you are tryin to get the bounds for.</param>
	/// <returns>The bounds.</returns>
	/// <exception cref="ArgumentNullException">
	/// Raised when <paramref name="screen"/> is null.
	/// </exception>
	public Rectangle GetBounds(Screen screen)
	{
		// Test args.
		return screen is null
			? throw new ArgumentNullException(nameof(screen))
			: screen.Bounds;
	}

	/// <summary>
	/// Gets the working area of a screen, such as that without the taskbar.
	/// </summary>
	/// <param name="screenIndex">The one-based index value of the screen you are trying to get the working area for.</param>
	/// <returns>The working area.</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	/// Raised when <paramref name="screenIndex"/> is out of range.
	/// </exception>
	public Rectangle GetScreenWorkingArea(Int32 screenIndex)
	{
		// Test args.
		if (screenIndex <= 0 || screenIndex > Screen.AllScreens.Length)
			throw new ArgumentOutOfRangeException(nameof(screenIndex));

		// Same one-based rule as GetBounds; the working area lies inside Bounds, so a 1920 by 1080
		// screen with a 40-pixel taskbar along the bottom gives 1920 by 1040.
		return Screen.AllScreens[screenIndex - 1].WorkingArea;
	}

	/// <summary>
	/// Gets the working area of a screen such as that without the taskbar.
	/// </summary>
	/// <param name="screen">The screen object you are trying to get the working area for.</param>
	/// <returns>The working area.</returns>
	/// <exception cref="ArgumentNullException">
	/// Raised when <paramref name="screen"/> is null.
	/// </exception>
	public Rectangle GetScreenWorkingArea(Screen screen)
	{
		// Test args.
		return screen is null
			? throw new ArgumentNullException(nameof(screen))
			: screen.WorkingArea;
	}

	/// <summary>
	/// Returns whether a screen is primary.
	/// </summary>
	/// <param name="screenIndex">The one-based index value of the screen you are tryin to check for primary status.</param>
	/// <returns>True if the screen is primary, otherwise false.</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	/// Raised when <paramref name="screenIndex"/> is out of range.
	/// </exception>
	public Boolean IsPrimary(Int32 screenIndex)
	{
		// Test args.
		if (screenIndex <= 0 || screenIndex > Screen.AllScreens.Length)
			throw new ArgumentOutOfRangeException(nameof(screenIndex));

		// Calling this for numbers 1 to GetScreenCount is how a caller finds the primary screen's
		// number.
		return Screen.AllScreens[screenIndex - 1].Primary;
	}

	/// <summary>
	/// Returns whether a screen is primary.
	/// </summary>
	/// <param name="screen">The screen object you are trying to check for primary status.</param>
	/// <returns>True if the screen is primary, otherwise false.</returns>
	/// <exception cref="ArgumentNullException">
	/// Raised when <paramref name="screen"/> is null.
	/// </exception>
	public Boolean IsPrimary(Screen screen)
	{
		// Test args.
		return screen is null
			? throw new ArgumentNullException(nameof(screen))
			: screen.Primary;
	}

	/// <summary>
	/// Gets the screen resolution.
	/// </summary>
	/// <param name="screen">The screen object you are tryin to get resolution for.</param>
	/// <param name="width">The width resolution.</param>
	/// <param name="height">The height resolution</param>
	/// <exception cref="ArgumentNullException">
	/// Raised when <paramref name="screen"/> is null.
	/// </exception>
	public void GetScreenResolution(Screen screen, out Int32 width, out Int32 height)
	{
		// Test args.
		if (screen is null)
			throw new ArgumentNullException(nameof(screen));

		// Resolution comes from Bounds, the full screen including the taskbar, not from
		// WorkingArea.
		width = screen.Bounds.Width;
		height = screen.Bounds.Height;
	}

	/// <summary>
	/// Gets the screen resolution.
	/// </summary>
	/// <param name="screenIndex">The one-based index value of the screen you are trying to get resolution for.</param>
	/// <param name="width">The width resolution.</param>
	/// <param name="height">The height resolution</param>
	/// <exception cref="ArgumentOutOfRangeException">
	/// Raised when <paramref name="screenIndex"/> is out of range.
	/// </exception>
	public void GetScreenResolution(Int32 screenIndex, out Int32 width, out Int32 height)
    {
		// Test args.
		if (screenIndex <= 0 || screenIndex > Screen.AllScreens.Length)
			throw new ArgumentOutOfRangeException(nameof(screenIndex));

		// Same one-based lookup as GetBounds; a 2560 by 1440 monitor reports width 2560 and height
		// 1440.
		width = Screen.AllScreens[screenIndex - 1].Bounds.Width;
		height = Screen.AllScreens[screenIndex - 1].Bounds.Height;
	}

	/// <summary>
	/// Gets screen information such as bounds (resolution), working area (resolution minus the taskbar), 
	/// device name, and primary status.
	/// </summary>
	/// <param name="screen">The screen object you are trying to get information for.</param>
	/// <param name="deviceName">The device name of the screen, such as \\.\DISPLAY1.</param>
	/// <param name="bounds">The screen bounds, such as the resolution.</param>
	/// <param name="workingArea">The working area, such as the resolution minus the taskbar.</param>
	/// <param name="primary">True if the screen is primary, otherwise false.</param>
	/// <exception cref="ArgumentNullException">
	/// Raised when <paramref name="screen"/> is null.
	/// </exception>
	public void GetScreenInformation(Screen screen, out String deviceName, out Size bounds,
									out Size workingArea, out Boolean primary)
	{
		// Test args.
		if (screen is null)
			throw new ArgumentNullException(nameof(screen));

		deviceName = screen.DeviceName;
		// Only sizes are returned; the screen's position in the virtual desktop, held in the
		// Location of Bounds and WorkingArea, is dropped.
		bounds = screen.Bounds.Size;
		workingArea = screen.WorkingArea.Size;
		primary = screen.Primary;
	}

	/// <summary>
	/// Gets screen information such as bounds (resolution), working area (resolution minus the taskbar), 
	/// device name, and primary status.
	/// </summary>
	/// <param name="screenIndex">The one-based index value of the screen you are trying to get information for.</param>
	/// <param name="deviceName">The device name of the screen, such as \\.\DISPLAY1.</param>
	/// <param name="bounds">The screen bounds, such as the resolution.</param>
	/// <param name="workingArea">The working area, such as the resolution minus the taskbar.</param>
	/// <param name="primary">True if the screen is primary, otherwise false.</param>
	/// <exception cref="ArgumentOutOfRangeException">
	/// Raised when <paramref name="screenIndex"/> is out of range.
	/// </exception>
	public void GetScreenInformation(Int32 screenIndex, out String deviceName, out Size bounds,
									out Size workingArea, out Boolean primary)
	{
		// Test args.
		if (screenIndex <= 0 || screenIndex > Screen.AllScreens.Length)
			throw new ArgumentOutOfRangeException(nameof(screenIndex));

		// Screen number 1 maps to AllScreens[0], and all four outputs read that same array
		// position.
		deviceName = Screen.AllScreens[screenIndex - 1].DeviceName;
		bounds = Screen.AllScreens[screenIndex - 1].Bounds.Size;
		workingArea = Screen.AllScreens[screenIndex - 1].WorkingArea.Size;
		primary = Screen.AllScreens[screenIndex - 1].Primary;
	}

	/// <summary>
	/// Gets the virtual screen resolution size of the combined screens.
	/// </summary>
	/// <param name="width">The width of the combined screens.</param>
	/// <param name="height">The height of the combined screens.</param>
	public void GetVirtualScreenResolution(out Int32 width, out Int32 height)
    {
		// VirtualScreen is the rectangle around all monitors together, so two 1920 by 1080 screens
		// side by side give width 3840 and height 1080, and stacked ones give width 1920 and
		// height 2160.
		width = SystemInformation.VirtualScreen.Width;
		height = SystemInformation.VirtualScreen.Height;
	}

	#endregion Methods
}
