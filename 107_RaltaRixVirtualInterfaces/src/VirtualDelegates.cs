/*
 * Declares the handler signatures for the virtual control events, each listing the data an event
 * passes, such as cell coordinates, key state, mouse position or tree node ids. All except
 * VirtualPanelTextEventDelegate return bool. When several handlers subscribe, invoking the event
 * yields only the last handler's result.
 */
namespace RaltaRix.Virtual.Interfaces
{
	using System;

	public delegate bool VirtualCutCopyPasteEventDelegate(string text);
	public delegate bool VirtualDataGridCellEventDelegate(int row, int column, string columnName, string cellText);
	public delegate bool VirtualDiscoveredEventDelegate(string eventName);
	public delegate bool VirtualEventDelegate();
	public delegate bool VirtualGridCellEventDelegate(int row, int column);
	public delegate bool VirtualKeyEventDelegate(int key, bool shift, bool control, bool alt);
	public delegate bool VirtualKeyPressEventDelegate(int key);
	public delegate bool VirtualListViewEventDelegate(int itemIndex);
	public delegate bool VirtualMonthCalendarEventDelegate(DateTime start, DateTime end);
	public delegate bool VirtualMouseEventDelegate(MouseButton button, int clickCount, int x, int y);
	/// <summary>
	/// This is the only delegate here that follows the sender and event-args pattern and returns
	/// nothing.
	/// </summary>
	public delegate void VirtualPanelTextEventDelegate(object sender, VirtualPanelTextEventArgs e);
	public delegate bool VirtualTorrovioIdChangedEventDelegate(int newTorrovioId);
	public delegate bool VirtualTorrovioXrayEventDelegate(string eventType, string eventDetails, string eventLevel);
	public delegate bool VirtualTreeEventDelegate(ref TreeNodeId nodeId);
	public delegate bool VirtualTreeGridCellEventDelegate(int row, int column, string path);
	/// <summary>
	/// Passes both the affected node and its parent by reference.
	/// </summary>
	public delegate bool VirtualTreeStructureEventDelegate(ref TreeNodeId nodeId, ref TreeNodeId parent);
}
