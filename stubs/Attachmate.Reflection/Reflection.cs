// Stands in for Attachmate.Reflection.dll, the .NET API of the Reflection terminal emulator. The emulator is a
// separate Windows program that this machine does not have: asking for it fails as it does where it is not
// installed, and the terminal, screen and view are interfaces that a running emulator would implement.
// A Workspace made in a test stands for a running emulator listening on its port: its IbmTerminal holds a screen of
// fields, types into it what it is sent, and answers an AID key with the next screen the test's host gives.
using System;
using System.Collections.Generic;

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

        internal static readonly Dictionary<int, Workspace> Running = new Dictionary<int, Workspace>();

        public static Guid StartProgram(int port) => throw new InvalidOperationException(NotInstalled);

        public static Application CreateApplication(int port)
        {
            lock (Running)
                return Running.TryGetValue(port, out Workspace workspace) ? workspace : throw new InvalidOperationException(NotInstalled);
        }

        public static void StopProgram(Guid instanceId) => throw new InvalidOperationException(NotInstalled);
    }

    /// <summary>A running workspace on a port, holding terminals opened from session files.</summary>
    public class Workspace : Application
    {
        private readonly Dictionary<string, object> mControls = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> mOpened = new List<string>();

        public Workspace(int port)
        {
            lock (MyReflection.Running) MyReflection.Running[port] = this;
        }

        /// <summary>The terminal the session file opens.</summary>
        public void AddSessionFile(string sessionFilePath, object control) => mControls[sessionFilePath] = control;

        public object CreateControl(string sessionFilePath)
        {
            if (!mControls.TryGetValue(sessionFilePath, out object control)) return null;
            mOpened.Add(sessionFilePath);
            return control;
        }

        public object[] GetControlsByFilePath(string sessionFilePath) =>
            mOpened.Contains(sessionFilePath) ? new[] { mControls[sessionFilePath] } : new object[0];

        public object GetObject(string objectName) => null;   // no frame: the workspace runs without a window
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

    /// <summary>A 3270/5250 terminal whose screen is made of fields.</summary>
    public class IbmTerminal : IIbmTerminal
    {
        public IbmTerminal(IbmScreen screen) { Screen = screen; }
        public IIbmScreen Screen { get; }
        public bool IsConnected { get; private set; }
        public event EventHandler AfterConnect;
        public event EventHandler BeforeDisconnect;
        public event EventHandler Closed;
        public ReturnCode Connect()
        {
            IsConnected = true;
            AfterConnect?.Invoke(this, EventArgs.Empty);
            return ReturnCode.Normal;
        }
    }

    /// <summary>
    /// A screen of fields. Typed text lands at the cursor only inside a modifiable field (else the keyboard locks:
    /// Error); an AID key (Enter, Clear, PA, PF keys) goes to Host, whose answer is shown as the next screen.
    /// </summary>
    public class IbmScreen : IIbmScreen
    {
        private char[] mText;
        private readonly List<(HostField Field, bool Protected)> mFields = new List<(HostField, bool)>();
        private int mCursor = 1;

        public IbmScreen(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
            mText = new string(' ', rows * columns).ToCharArray();
        }

        /// <summary>The host: given the key and the screen's text, shows its answer by calling Show.</summary>
        public Action<IbmScreen, ControlKeyCode> Host;

        public int Rows { get; }
        public int Columns { get; }
        public int CursorRow => (mCursor - 1) / Columns + 1;
        public int CursorColumn => (mCursor - 1) % Columns + 1;
        public int ScreenSettleTime { get; set; }
        public event EventHandler NewScreenReady;
        public event EventHandler ScreenChanged;
        public event BeforeSendKeyEventHandler BeforeSendKey;
        public event BeforeSendControlKeyEventHandler BeforeSendControlKey;

        /// <summary>Puts a field on the screen with its text.</summary>
        public void AddField(int row, int column, int length, string text, bool isProtected)
        {
            mFields.Add((new HostField(row, column, length, text), isProtected));
            text.PadRight(length).Substring(0, length).CopyTo(0, mText, ScreenCoordinateToIndex(row, column) - 1, length);
        }

        /// <summary>Clears the screen and its fields; the host then adds the next screen's and calls Show.</summary>
        public void Clear()
        {
            mFields.Clear();
            mText = new string(' ', Rows * Columns).ToCharArray();
            mCursor = 1;
        }

        public void Show()
        {
            ScreenChanged?.Invoke(this, EventArgs.Empty);
            NewScreenReady?.Invoke(this, EventArgs.Empty);
        }

        public string GetText(int startRow, int startColumn, int length)
        {
            int start = ScreenCoordinateToIndex(startRow, startColumn) - 1;
            if (start + length > mText.Length) throw new ArgumentOutOfRangeException(nameof(length));
            return new string(mText, start, length);
        }

        public HostField[] GetFields(FieldType type)
        {
            var fields = new List<HostField>();
            foreach (var (field, isProtected) in mFields)
            {
                if (type == FieldType.All || (type == FieldType.Protected) == isProtected)
                    fields.Add(new HostField(field.StartRow, field.StartColumn, field.Length,
                        GetText(field.StartRow, field.StartColumn, field.Length)));
            }
            return fields.ToArray();
        }

        public int ScreenCoordinateToIndex(int row, int column)
        {
            if (row < 1 || row > Rows || column < 1 || column > Columns) throw new ArgumentOutOfRangeException(nameof(row));
            return (row - 1) * Columns + column;
        }

        public ReturnCode WaitForHostSettle(int timeout, int settleTime) => ReturnCode.Normal;

        public ReturnCode SendKeys(string text)
        {
            var args = new BeforeSendKeyEventArgs(text);
            BeforeSendKey?.Invoke(this, args);
            if (args.Cancel) return ReturnCode.Cancelled;
            foreach (char c in text)
            {
                if (!InModifiableField(mCursor)) return ReturnCode.Error;
                mText[mCursor - 1] = c;
                mCursor++;
            }
            return ReturnCode.Normal;
        }

        public ReturnCode SendControlKey(ControlKeyCode key)
        {
            var args = new BeforeSendControlKeyEventArgs(key);
            BeforeSendControlKey?.Invoke(this, args);
            if (args.Cancel) return ReturnCode.Cancelled;
            if (key == ControlKeyCode.Enter || key == ControlKeyCode.Clear || key.ToString().StartsWith("PA")
                || (key >= ControlKeyCode.F1 && key <= ControlKeyCode.F24))
                Host?.Invoke(this, key);
            return ReturnCode.Normal;
        }

        public ReturnCode MoveCursorTo(int position)
        {
            if (position < 1 || position > mText.Length) return ReturnCode.Error;
            mCursor = position;
            return ReturnCode.Normal;
        }

        private bool InModifiableField(int position)
        {
            foreach (var (field, isProtected) in mFields)
            {
                int start = ScreenCoordinateToIndex(field.StartRow, field.StartColumn);
                if (!isProtected && position >= start && position < start + field.Length) return true;
            }
            return false;
        }
    }
}
