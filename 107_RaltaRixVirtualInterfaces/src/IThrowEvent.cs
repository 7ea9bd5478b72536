namespace RaltaRix.Virtual.Interfaces
{
	using System;

	/// <summary>
	/// The event interface a subscriber's event proxy stands for (RaltaRixIPCEventProxy): a translator or broker raises
	/// the subscribed event with the arguments of its virtual event delegate (VirtualDelegates.cs).
	/// </summary>
	public interface IThrowEvent
	{
		bool ThrowEvent();
		bool ThrowEvent(int param1);
		bool ThrowEvent(string param1);
		bool ThrowEvent(int param1, int param2);
		bool ThrowEvent(int row, int column, string path);
		bool ThrowEvent(TreeNodeId nodeId);
		bool ThrowEvent(DateTime start, DateTime end);
		bool ThrowEvent(int key, bool shift, bool control, bool alt);
		bool ThrowEvent(MouseButton button, int clickCount, int x, int y);
		bool ThrowEvent(string eventType, string eventDetails, string eventLevel);
	}
}
