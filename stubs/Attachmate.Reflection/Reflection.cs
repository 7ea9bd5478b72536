// Stands in for Attachmate.Reflection.dll, the .NET API of the Reflection terminal emulator. The emulator is a
// separate Windows program that this machine does not have: asking for it fails as it does where it is not
// installed, and the terminal, screen and view are interfaces that a running emulator would implement.
using System;

namespace Attachmate.Reflection
{
    /// <summary>The result of a call into the emulator.</summary>
    public enum ReturnCode
    {
        Normal = 0,
        Error = 1,
        Timeout = 2,
        Cancelled = 3,
    }

    /// <summary>What closing a view does with unsaved session changes.</summary>
    public enum CloseOption
    {
        CloseNoSave = 0,
        CloseSave = 1,
        ClosePrompt = 2,
    }
}

namespace Attachmate.Reflection.Framework
{
    /// <summary>A running Reflection workspace.</summary>
    public interface Application
    {
        object CreateControl(string sessionFilePath);
        object[] GetControlsByFilePath(string sessionFilePath);
        object GetObject(string objectName);
    }

    /// <summary>Starts and reaches the Reflection workspace program.</summary>
    public static class MyReflection
    {
        private const string NotInstalled = "The Reflection Workspace program is not installed on this machine.";

        public static Guid StartProgram(int port) => throw new InvalidOperationException(NotInstalled);

        public static Application CreateApplication(int port) => throw new InvalidOperationException(NotInstalled);

        public static void StopProgram(Guid instanceId) => throw new InvalidOperationException(NotInstalled);
    }
}

namespace Attachmate.Reflection.UserInterface
{
    public interface IView
    {
        object Control { get; }
        void Focus();
        void Close(Attachmate.Reflection.CloseOption option);
    }

    public interface IFrame
    {
        bool Visible { get; set; }
        IView[] AllViews { get; }
        IView CreateView(object control);
    }
}

namespace Attachmate.Reflection.Emulation.IbmHosts
{
    /// <summary>The control keys of an IBM 3270/5250 terminal.</summary>
    public enum ControlKeyCode
    {
        Attention, BackTab, Backspace, Clear, CursorDown, CursorLeft, CursorRight, CursorSelect, CursorUp, Delete, Dup,
        End, Enter, EraseEOF, EraseField, EraseInput, FieldExit, Help, Home, Insert, NewLine, NextScreen, PreviousScreen,
        Print, Reset, SysReq, Tab,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        PA1, PA2, PA3,
    }

    public enum FieldType
    {
        All,
        Modifiable,
        Protected,
    }

    /// <summary>A field of the host screen.</summary>
    public class HostField
    {
        public HostField(int startRow, int startColumn, int length, string text)
        {
            StartRow = startRow;
            StartColumn = startColumn;
            Length = length;
            Text = text;
        }

        public int StartRow { get; }
        public int StartColumn { get; }
        public int Length { get; }
        public string Text { get; }
    }

    public class BeforeSendKeyEventArgs : EventArgs
    {
        public BeforeSendKeyEventArgs(string key)
        {
            Key = key;
        }

        public string Key { get; }
        public bool Cancel { get; set; }
    }

    public class BeforeSendControlKeyEventArgs : EventArgs
    {
        public BeforeSendControlKeyEventArgs(ControlKeyCode key)
        {
            Key = key;
        }

        public ControlKeyCode Key { get; }
        public bool Cancel { get; set; }
    }

    public delegate void BeforeSendKeyEventHandler(object sender, BeforeSendKeyEventArgs e);
    public delegate void BeforeSendControlKeyEventHandler(object sender, BeforeSendControlKeyEventArgs e);

    public interface IIbmScreen
    {
        int Rows { get; }
        int Columns { get; }
        int CursorRow { get; }
        int CursorColumn { get; }
        int ScreenSettleTime { get; set; }
        event EventHandler NewScreenReady;
        event EventHandler ScreenChanged;
        event BeforeSendKeyEventHandler BeforeSendKey;
        event BeforeSendControlKeyEventHandler BeforeSendControlKey;
        string GetText(int startRow, int startColumn, int length);
        HostField[] GetFields(FieldType type);
        int ScreenCoordinateToIndex(int row, int column);
        ReturnCode WaitForHostSettle(int timeout, int settleTime);
        ReturnCode SendKeys(string text);
        ReturnCode SendControlKey(ControlKeyCode key);
        ReturnCode MoveCursorTo(int position);
    }

    public interface IIbmTerminal
    {
        IIbmScreen Screen { get; }
        bool IsConnected { get; }
        event EventHandler AfterConnect;
        event EventHandler BeforeDisconnect;
        event EventHandler Closed;
        ReturnCode Connect();
    }
}
